/// <summary>
/// キャラクターの種類.
/// 1 ~ 11 が体験版で使えるキャラクター. 1000 以上はプレイヤーが使えないキャラクター.
/// 並びは旧セーブデータのキャラクター一覧 (SaveFile.oldCharList) の順.
/// </summary>
public enum CharType
{
	/// <summary>
	/// None is 0, so the playable types start at 1 in list order.
	/// </summary>
	None = 0,
	/// <summary>
	/// Reimu is 1 through Frandre at 11. Inserting a name anywhere here shifts every later value.
	/// </summary>
	Reimu, Marisa, Rumia, Daiyousei, Cirno, Meirin, Koakuma, Patchouli, Sakuya, Remilia, Frandre,
	Letty, Tyen, Alice, Lilywhite, Runasa, Meruran, Ririka, Youmu, Yuyuko, Ran, Yukari, Suika,
	Udonge, Mokou, Wriggle, Mystia, Keine, Tewi, Eirin, Kaguya, Ayaya, Hatate, Medicine, Yuuka,
	Komachi, Eiki, Reisen, Yorihime, Toyohime, Nitori, Momiji,
	Hina, Sanae, Kanako, Suwako, Yamame, Yuugi, Orin, Okuu, Koishi,
	Nazrin, Kogasa, Ichirin, Murasa, Shou, Hijiri, Nue,

	/// <summary>
	/// NonPlayable pins 1000, so Zako is 1001 and Akyuu 1002. New playable types must go before it.
	/// </summary>
	NonPlayable = 1000,
	Zako,
	Akyuu,
}

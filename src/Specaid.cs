/// <summary>
/// スペカのエフェクト番号 (BattleChar.specaFx の添字).
/// </summary>
public static class Specaid
{
	public const int alice_artful_sacrifice = 0;
	/// <summary>
	/// Values repeat because each one indexes its own character's specaFx. cirno and lily each have
	/// a second effect at 1.
	/// </summary>
	public const int cirno_cold_snap = 0;
	public const int cirno_lingering_cold = 1;
	public const int lily_spring_call = 0;
	public const int lily_spring_dest = 1;
	public const int meiling_nobody_end = 0;
	public const int remilia_charisma = 0;
	public const int sakuya_secret_skill = 0;
	public const int shinki_suijaku = 0;
}

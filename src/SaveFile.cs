/*
 * Reads a legacy encrypted save file, if one exists, and copies its settings, parties, onmyo
 * slots, unlocked characters and flags into a SaveInstance. The class mirrors the old serialized
 * layout so BinaryFormatter can rebuild it, and Initialize gives fields defaults both on
 * construction and before deserialization fills them. OverrideIfExists is the entry point: it
 * finds the file under the application-data folder, decrypts it with DES, deserializes it through
 * SaveDataBinder, then maps each old field onto the new save. Character numbers in the old data
 * are positions in oldCharList, so that list's order is part of the file format.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;
using UnityEngine;

[Serializable]
internal class SaveFile {
	/// <summary>
	/// Bit count of charUnlock; migration reads only the first oldCharList.Length bits.
	/// </summary>
	const int MAX_CHAR_NUMBER = 256;
	/// <summary>
	/// Number of party slots Initialize creates.
	/// </summary>
	const int DECK_SAVESLOT_SIZE = 10;
	const int ONMYO_PARTS_LENGTH = 32;
	/// <summary>
	/// Onmyo slot count; the stored array holds one extra entry because migration reads from index
	/// 1.
	/// </summary>
	const int ONMYO_SLOT_SIZE = 10;

	public int version=0;
	public string playerName;
	public int winCount;
	public int loseCount;
	public int drawCount;
	/// <summary>
	/// Bit i marks oldCharList[i] as unlocked.
	/// </summary>
	BitArray charUnlock;
	DictionaryBit32<Int16> eventFlags;
	DictionaryBit32<Int16> chapterFlags;
	DeckSaveData[] partyData;
	public float volumeBGM;
	public float volumeSE;
	BitArray hasScenarioShown;
	DictionaryBit32<Int16> hasChapterShown;
	public String lastConnectedIP;

	// VersionAdded の指定は、それ以降のバージョンはこの項目を含むこと。
	[OptionalField(VersionAdded = 2)]
	bool useNAT;
	[OptionalField(VersionAdded = 2)]
	string masterServerAddr;
	[OptionalField(VersionAdded = 2)]
	string natFacilitatorAddr;
	[OptionalField(VersionAdded = 2)]
	bool startWithBirdview;
	[OptionalField(VersionAdded = 2)]
	bool pauseWhenLostFocus;
	[OptionalField(VersionAdded = 3)]
	bool allowSpectateByDefault;
	[OptionalField(VersionAdded = 4)]
	BitArray hasOnmyoPartsYIN;
	[OptionalField(VersionAdded = 4)]
	BitArray hasOnmyoPartsYAN;
	[OptionalField(VersionAdded = 4)]
	OnmyoDama.Settings[] onmyoSaveData;

	//  逆シリアライズ時にのみコールバックが呼ばれる、初期化用
	[OnDeserializing]
	void OnDeserializing(StreamingContext context) {
		// BinaryFormatter does not run the constructor, so defaults are set here before stored
		// values overwrite them; fields absent from an older stream keep these values.
		Initialize();
	}
	SaveFile() {
		Initialize();
	}

	/// <summary>
	/// Appended to the folder path built in OverrideIfExists to locate the legacy file.
	/// </summary>
	[NonSerialized] static readonly string FileName = "/thbsave.dat";
	[NonSerialized] static readonly string KeyCode64 = "YOUR_KEY";
	[NonSerialized] static readonly string IVCode64 = "YOUR_IV_";

	/// <summary>
	/// Turns an old character number into a permanent ID; both party members and charUnlock bits
	/// index this list, so entries must keep their positions, e.g. index 2 is Marisa variant 0.
	/// </summary>
	[NonSerialized] static PermanentCharID[] oldCharList = new[] {
		new PermanentCharID(CharType.Reimu,0),
		new PermanentCharID(CharType.Reimu,1),
		new PermanentCharID(CharType.Marisa,0),
		new PermanentCharID(CharType.Marisa,1),
		new PermanentCharID(CharType.Rumia,0),
		new PermanentCharID(CharType.Daiyousei,0),
		new PermanentCharID(CharType.Cirno,0),
		new PermanentCharID(CharType.Cirno,1),
		new PermanentCharID(CharType.Meirin,0),
		new PermanentCharID(CharType.Meirin,1),
		new PermanentCharID(CharType.Koakuma,0),
		new PermanentCharID(CharType.Patchouli,0),
		new PermanentCharID(CharType.Patchouli,1),
		new PermanentCharID(CharType.Sakuya,0),
		new PermanentCharID(CharType.Sakuya,1),
		new PermanentCharID(CharType.Remilia,0),
		new PermanentCharID(CharType.Remilia,1),
		new PermanentCharID(CharType.Frandre,0),
		new PermanentCharID(CharType.Frandre,1),
		new PermanentCharID(CharType.Letty,0),
		new PermanentCharID(CharType.Tyen,0),
		new PermanentCharID(CharType.Tyen,1),
		new PermanentCharID(CharType.Alice,0),
		new PermanentCharID(CharType.Alice,1),
		new PermanentCharID(CharType.Lilywhite,0),
		new PermanentCharID(CharType.Runasa,0),
		new PermanentCharID(CharType.Meruran,0),
		new PermanentCharID(CharType.Ririka,0),
		new PermanentCharID(CharType.Youmu,0),
		new PermanentCharID(CharType.Youmu,1),
		new PermanentCharID(CharType.Yuyuko,0),
		new PermanentCharID(CharType.Yuyuko,1),
		new PermanentCharID(CharType.Ran,0),
		new PermanentCharID(CharType.Ran,1),
		new PermanentCharID(CharType.Yukari,0),
		new PermanentCharID(CharType.Yukari,1),
		new PermanentCharID(CharType.Suika,0),
		new PermanentCharID(CharType.Udonge,0),
		new PermanentCharID(CharType.Mokou,0),
		new PermanentCharID(CharType.Udonge,1),
		new PermanentCharID(CharType.Mokou,1),
		new PermanentCharID(CharType.Wriggle,0),
		new PermanentCharID(CharType.Mystia,0),
		new PermanentCharID(CharType.Keine,0),
		new PermanentCharID(CharType.Keine,1),
		new PermanentCharID(CharType.Tewi,0),
		new PermanentCharID(CharType.Eirin,0),
		new PermanentCharID(CharType.Eirin,1),
		new PermanentCharID(CharType.Kaguya,0),
		new PermanentCharID(CharType.Kaguya,1),
		new PermanentCharID(CharType.Ayaya,0),
		new PermanentCharID(CharType.Ayaya,1),
		new PermanentCharID(CharType.Hatate,0),
		new PermanentCharID(CharType.Hatate,1),
		new PermanentCharID(CharType.Medicine,0),
		new PermanentCharID(CharType.Yuuka,0),
		new PermanentCharID(CharType.Yuuka,1),
		new PermanentCharID(CharType.Komachi,0),
		new PermanentCharID(CharType.Komachi,1),
		new PermanentCharID(CharType.Eiki,0),
		new PermanentCharID(CharType.Eiki,1),
		new PermanentCharID(CharType.Reisen,0),
		new PermanentCharID(CharType.Yorihime,0),
		new PermanentCharID(CharType.Toyohime,0),
		new PermanentCharID(CharType.Sakuya,2),
		new PermanentCharID(CharType.Remilia,2),
		new PermanentCharID(CharType.Letty,1),
		new PermanentCharID(CharType.Alice,2),
		new PermanentCharID(CharType.Suika,1),
		new PermanentCharID(CharType.Nitori,0),
		new PermanentCharID(CharType.Momiji,0),
	};

	// 旧データからの移行を試みる、移行できたらtrue
	internal static bool OverrideIfExists(SaveInstance newSaveData) {
		// Backslashes become forward slashes so the whole path uses one separator.
		string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
		path = path.Replace("\\", "/") + "/JALDADOR" + FileName;
		// With no legacy file there is nothing to migrate and the new save is left untouched.
		if(!File.Exists(path)) {
			return false;
		}
		SaveFile oldSaveData = null;
		// A failure in opening, decrypting or deserializing is logged and reported as no
		// migration; the new save is unchanged because copying starts only after this block.
		try {
			using(FileStream fs = File.Open(path, FileMode.Open)) {
				var des = new DESCryptoServiceProvider();
				using(var cs = new CryptoStream(fs, des.CreateDecryptor(System.Text.Encoding.ASCII.GetBytes(KeyCode64), System.Text.Encoding.ASCII.GetBytes(IVCode64)), CryptoStreamMode.Read)) {
					var bf = new BinaryFormatter();
					// The binder resolves stored type names during deserialization.
					bf.Binder = new SaveDataBinder();
					oldSaveData = bf.Deserialize(cs) as SaveFile;
				}
			}
		} catch(Exception ex) {
			Debug.LogError(ex);
			Debug.LogError("OldSaveFile is broken.");
			return false;
		}
		newSaveData.player.name = oldSaveData.playerName;
		// Volumes round up to the next tenth and clamp to 0..1, e.g. 0.73 gives ceil(7.3)=8, so
		// 0.8; 1.05 gives 1.1, clamped to 1.
		newSaveData.volumeBGM = Mathf.Clamp01(Mathf.Ceil(oldSaveData.volumeBGM * 10)/10f);
		newSaveData.volumeSE = Mathf.Clamp01(Mathf.Ceil(oldSaveData.volumeSE * 10)/10f);
		newSaveData.autoBirdview = oldSaveData.startWithBirdview;
		newSaveData.autoPauseBackground = oldSaveData.pauseWhenLostFocus;
		newSaveData.lastUsedIP = oldSaveData.lastConnectedIP;
		int partyCount = 0;
		// In the demo build selected starts true, so no party becomes lastSelectedParty.
		bool selected = false || Version.isDemo;
		// Empty slots are skipped, so names count only kept parties: if slots 0 and 2 are filled
		// they become パーティ 1 and パーティ 2.
		foreach(var party in oldSaveData.partyData) {
			if(party.IsEmpty)
				continue;
			partyCount++;
			var data = new DeckData();
			data.name = "パーティ " + partyCount;
			for(int i = 0; i < 6; i++) {
				// Each of the six old member values indexes oldCharList and is converted to a
				// database ID.
				data.member[i].Apply(oldCharList[party.member[i]].ToCharDBID());
			}
			newSaveData.savedParty.Add(data);
			if(!selected) {
				selected = true;
				// Only the first kept party becomes the last selected one.
				newSaveData.lastSelectedParty.Apply(data);
			}
		}
		// スロットナンバーにズレがあるので注意
		for(int i=0;i< ONMYO_SLOT_SIZE; i++) {
			// Old slot i+1 feeds new slot i, so old slot 0 is never read.
			var data = oldSaveData.onmyoSaveData[i+1];
			if(data == null)
				continue;
			// A -1 in either half means the slot holds no onmyo and is skipped.
			if(data.YIN == -1 || data.YAN == -1)
				continue;

			OnmyoDama newOnmyo = new OnmyoDama(data.YIN, data.YAN);
			// An existing new slot is updated in place; an empty one receives the new object.
			if(newSaveData.onmyoDama[i] == null) {
				newSaveData.onmyoDama[i] = newOnmyo;
			} else {
				newSaveData.onmyoDama[i].Apply(newOnmyo);
			}
			// The first migrated slot becomes selected only while no slot is selected (negative
			// value).
			if(newSaveData.lastSelectedOnmyoSlot < 0) {
				newSaveData.lastSelectedOnmyoSlot = i;
			}

		}
		// Only bits within oldCharList are checked; bit i unlocks oldCharList[i].
		for(int i = 0; i < oldCharList.Length; i++) {
			if(oldSaveData.charUnlock.Get(i)) {
				newSaveData.charList.Add(oldCharList[i].ToCharDBID());
			}
		}
		newSaveData.hasOnmyoPartsYIN = oldSaveData.hasOnmyoPartsYIN;
		newSaveData.hasOnmyoPartsYAN = oldSaveData.hasOnmyoPartsYAN;
		newSaveData.chapterFlags = oldSaveData.chapterFlags;
		// The old event flags become the new save's trigger flags.
		newSaveData.triggerFlags = oldSaveData.eventFlags;
		return true;
	}
	/// <summary>
	/// Combines scenario and chapter as scenario*100+chapter, e.g. scenario 3 chapter 12 gives 312;
	/// keys stay distinct only while chapter is below 100.
	/// </summary>
	static Int16 EventFlagKey(int scenario, int chapter) {
		return (Int16)(scenario * 100 + chapter);
	}
	/// <summary>
	/// Resets counters, volumes, strings, bit arrays, flag dictionaries and slot arrays; useNAT,
	/// the two address strings and allowSpectateByDefault are not set here.
	/// </summary>
	void Initialize() {
		version = 0;
		winCount = 0;
		loseCount = 0;
		drawCount = 0;
		volumeBGM = 0;
		volumeSE = 0;
		startWithBirdview = false;
		pauseWhenLostFocus = false;
		playerName = "";
		lastConnectedIP = "";
		charUnlock = new BitArray(MAX_CHAR_NUMBER);
		eventFlags = new DictionaryBit32<Int16>();
		chapterFlags = new DictionaryBit32<Int16>();
		hasOnmyoPartsYIN = new BitArray(ONMYO_PARTS_LENGTH);
		hasOnmyoPartsYAN = new BitArray(ONMYO_PARTS_LENGTH);
		partyData = Enumerable.Repeat(new DeckSaveData(),DECK_SAVESLOT_SIZE).ToArray();
		// Allocates ONMYO_SLOT_SIZE+1 entries so that indices 1 to 10, read by migration, exist.
		onmyoSaveData = Enumerable.Repeat(new OnmyoDama.Settings(),ONMYO_SLOT_SIZE+1).ToArray();
	}
}

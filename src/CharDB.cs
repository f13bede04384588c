/*
 * Describes characters and stores them in a lookup table. CharID pairs a character type with a
 * rank, and in equality a rank of -1 matches any rank. CharStatus holds one character's stats,
 * names and assets, and its copy constructor gives each copy its own CharID. CharDB is a
 * ScriptableObject that keeps an array of CharStatus and finds entries by array index, by CharID
 * (so the rank wildcard applies) or by a substring of the name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// キャラクターの識別IDであり、キャラクターの種類と、ランク値を持つ。
/// </summary>
[Serializable]
public sealed class CharID : IEquatable<CharID> {
	/// <summary>
	/// キャラクター種類ID
	/// </summary>
	public CharType type = CharType.None;
	
	/// <summary>
	/// ランク。★の数。
	/// </summary>
	public int rank = 0;
	
	public CharID() { }
	
	/// <summary>
	/// Goes through Apply, so a null src leaves this ID at None with rank 0.
	/// </summary>
	public CharID(CharID src) { Apply(src); }

	public CharID(CharType type, int rank) {
		this.type = type;
		this.rank = rank;
	}

	/// <summary>
	/// IDが正しいか。
	/// </summary>
	public bool isValid {
		get {
			// NonPlayable is rejected here as well as None, so GetCharStatus returns null for it
			// without searching.
			return type != CharType.None && type != CharType.NonPlayable;
		}
	}
	
	public bool isPlayable {
		get {
			// Playability depends only on the enum's numeric value being below 1000.
			return type != CharType.None && 1000 > (int)type;
		}
	}
	
	public CharID Clone() { return new CharID(this); }
	
	/// <summary>
	/// srcの値をコピー。
	/// </summary>
	public void Apply(CharID src) {
		// A null source resets to the default state instead of throwing.
		if (src == null) {
			type = CharType.None;
			rank = 0;
		}
		else {
			type = src.type;
			rank = src.rank;
		}
	}

	public bool Equals(CharID other) {
		if (object.ReferenceEquals(other, null)) return false;
		if (object.ReferenceEquals(other, this)) return true;
		// A rank of -1 on either side acts as a wildcard: CharID(t, -1) equals CharID(t, 3), while
		// CharID(t, 2) does not equal CharID(t, 3).
		return type == other.type && (rank == -1 || other.rank == -1 || rank == other.rank);
	}

	public override bool Equals(object obj) {
		if (object.ReferenceEquals(obj, null)) return false;
		if (object.ReferenceEquals(obj, this)) return true;
		var other = obj as CharID;
		if (other == null) return false;
		return type == other.type && (rank == -1 || other.rank == -1 || rank == other.rank);
	}

	public override int GetHashCode() {
		// Combines type and rank with XOR.
		return type.GetHashCode() ^ rank.GetHashCode();
	}
	
	public override string ToString() {
		return type.ToString() + " " + rank.ToString();
	}
}

/// <summary>
/// キャラクターのステータス。
/// </summary>
[Serializable]
public class CharStatus {
	/// <summary>
	/// キャラクターが存在しない状態か。
	/// </summary>
	public bool disabled = false;
	
	/// <summary>
	/// キャラクターの識別ID
	/// </summary>
	public CharID charID = new CharID();
	
	/// <summary>
	/// アセット名。
	/// </summary>
	public string assetName = "";
	
	/// <summary>
	/// キャラクター名。
	/// </summary>
	public string charName = "";
	
	/// <summary>
	/// キャラクター名（ルビ）
	/// </summary>
	public string charRuby = "";

	/// <summary>
	/// キャラクターの攻撃ポイントの使用数。
	/// </summary>
	public int cost = 0;

	/// <summary>
	/// キャラクターの通常ライフ。
	/// </summary>
	public int HP = 0;

	/// <summary>
	/// 詳細表示に用いるフレーバーテキスト。
	/// </summary>
	public string detailFlavorText = "";

	/// <summary>
	/// キャラクターの通常攻撃力。
	/// </summary>
	public int ATK = 0;
	
	/// <summary>
	/// キャラクターの通常知力。
	/// </summary>
	public int INT = 0;
	
	/// <summary>
	/// キャラクターの通常射程。
	/// </summary>
	public int RNG = 0;
	
	/// <summary>
	/// キャラクターの通常反応速度。
	/// </summary>
	public int SPD = 0;
	
	/// <summary>
	/// キャラクターの指標となるスキル数値。
	/// </summary>
	public int skill = 0;
	
	public SpecaBehaviour specaPrefab = null;

	public SpecaBehaviour specaPrefabAlt = null;
	
	/// <summary>
	/// キャラクターのアイコン画像。
	/// </summary>
	public Texture2D faceIcon = null;

	public CharStatus() { }
	
	public CharStatus(CharStatus src) {
		// charID is cloned so that changing the copy's ID leaves the source alone; prefabs and the
		// icon are reference fields and are assigned as they are.
		charID = src.charID.Clone();
		disabled = src.disabled;
		assetName = src.assetName;
		charName = src.charName;
		charRuby = src.charRuby;
		cost = src.cost;
		HP = src.HP;
		ATK = src.ATK;
		INT = src.INT;
		RNG = src.RNG;
		SPD = src.SPD;
		skill = src.skill;
		detailFlavorText = src.detailFlavorText;
		specaPrefab = src.specaPrefab;
		specaPrefabAlt = src.specaPrefabAlt;
		faceIcon = src.faceIcon;
	}

	public string rankedName {
		// With rank 3 this gives charName followed by three ★. The rank must not be negative,
		// because new string throws for a negative count.
		get { return charName + new string('★', charID.rank); }
	}

	public string detailTexturePath
	{
		// An assetName of "abc" gives "CharDetail/shousai_abc".
		get { return "CharDetail/shousai_" + assetName; }
	}
}

/// <summary>
/// キャラクターデータベース。
/// </summary>
public sealed class CharDB : ScriptableObject {
	/// <summary>
	/// バトルで使用するキャラクターの配列。
	/// </summary>
	public CharStatus[] db = null;
	
	public CharStatus this[int charIndex] {
		get {
			// An index out of range gives null instead of an exception.
			if (!isValid(charIndex)) return null;
			return db[charIndex];
		}
	}
	
	/// <summary>
	/// 操作キャラを返す。
	/// </summary>
	public IEnumerable<CharStatus> allPlayableChar {
		get {
			// The filter is lazy and runs against db each time the result is enumerated. Disabled
			// entries are excluded here and in allNonplayableChar.
			return db.Where(status => !status.disabled && status.charID.isPlayable);
		}
	}

	/// <summary>
	/// NPCキャラを返す。
	/// </summary>
	public IEnumerable<CharStatus> allNonplayableChar {
		get {
			return db.Where(status => !status.disabled && !status.charID.isPlayable);
		}
	}

	public bool isValid(int charIndex) {
		// db must be assigned, or this throws.
		return 0 <= charIndex && charIndex < db.Length;
	}
	
	public int GetCharIndex(CharID id) {
		// Returns -1 when nothing matches. Because CharID.Equals is used, an id with rank -1
		// returns the first entry of that type.
		return Array.FindIndex(db, o => o.charID.Equals(id));
	}
	
	/// <summary>
	/// idに一致するCharStatusを検索して返す。
	/// </summary>
	/// <param name="id">キャラクターIDオブジェクト。</param>
	/// <returns>完全一致するものがあればそのCharStatus。なければnull。</returns>
	public CharStatus GetCharStatus(CharID id) {
		// id must not be null. Despite the summary, an id with rank -1 matches the first entry of
		// its type through the wildcard in Equals.
		if (!id.isValid) return null;
		return db.FirstOrDefault(o => o.charID.Equals(id));
	}
	
	/// <summary>
	/// 指定したキャラクター名とランクのステータスを検索する。
	/// </summary>
	/// <param name="charName">キャラクター名。</param>
	/// <param name="rank">ランク。ランクにかかわらず、キャラクター名のみで検索する場合は負の値。</param>
	/// <returns>該当するステータス。存在しない場合はnull。</returns>
	public CharStatus FindChar(string charName, int rank) {
		if (string.IsNullOrEmpty(charName)) return null;
		// The name matches as a substring, so a search for "A" also finds "AB". The first hit in
		// array order wins, and every entry's charName must be non-null.
		return db.FirstOrDefault(s => s.charName.Contains(charName) && (rank < 0 || s.charID.rank == rank));
	}
}

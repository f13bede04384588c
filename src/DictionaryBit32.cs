/*
 * Keeps one 32-bit mask per key and exposes each bit as a boolean through a two-argument indexer,
 * which sets bits with Open and clears them with Close. A non-serialized dirty flag records
 * whether any bit changed since the last serialization or deserialization.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

/// <summary>
/// .Net のDictionaryにビット演算の機能をつけ足したやつ
/// </summary>
[Serializable]
class DictionaryBit32<T> where T : struct
{
	[NonSerialized]
	private bool dirty;
	private Dictionary<T, int> flags = new Dictionary<T, int>();

	public bool isDirty {
		get { return dirty; }
	}

	[OnSerialized]
	private void OnSerialized (StreamingContext context)
	{
		dirty = false;
	}

	[OnDeserialized]
	private void OnDeserialized (StreamingContext context)
	{
		dirty = false;
	}

	#region meta accessing

	/// <summary>
	/// Tests bit index of x; for example, x = 5 and index 2 gives 5 &amp; 4 = 4, so it returns
	/// true.
	/// </summary>
	bool IsBitOn (int x, int index)
	{
		return (x & (1 << index)) != 0;
	}

	bool IsOpen (T key, int index)
	{
		return flags.ContainsKey (key) ? IsBitOn (flags [key], index) : false;
	}

	/// <summary>
	/// Unlocks the light of id.
	/// </summary>
	/// <param name="index">bit index in the group</param>
	void Open (T key, int index)
	{
		if (flags.ContainsKey (key)) {
			if (IsBitOn (flags [key], index))
				return;
			// A bit that is already set returns early, so dirty only turns true when the mask
			// really changes; for example, index 3 ORs in 8.
			flags [key] |= (1 << index);
		} else {
			flags.Add (key, 1 << index);
		}
		dirty = true;
	}
	
	void Close (T key, int index)
	{
		if (IsOpen (key, index)) {
			// XOR clears the bit here only because IsOpen has confirmed it is set; for example,
			// mask 0b101 with index 2 becomes 0b001.
			flags [key] ^= (1 << index);
			dirty = true;
		}
	}

	#endregion
	/// <summary>
	/// 内容をコピー
	/// </summary>
	/// <param name="src">Source.</param>
	public void Apply (DictionaryBit32<T> src)
	{
		// Replaces every entry with src's masks; the int values are copied, so later changes to
		// one dictionary do not show in the other.
		flags.Clear ();
		foreach (var pair in src.flags) {
			flags.Add (pair.Key, pair.Value);
		}
	}

	public bool this [T key, int index] {
		get { return IsOpen (key, index); }
		set {
			if (value)
				Open (key, index);
			else
				Close (key, index);
		}
	}
	
	public void Clear ()
	{
		flags.Clear ();
	}
}

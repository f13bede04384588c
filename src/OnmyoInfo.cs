/*
 * Holds onmyo configuration. OnmyoData is one serializable entry whose desc template has [p1] and
 * [p2] replaced by its params. OnmyoDama holds a yin and yan pair that can be copied. OnmyoDB is
 * an asset holding separate yin and yan entry arrays.
 */
using UnityEngine;


[System.Serializable]
public class OnmyoData
{
	public string name;

	[TextArea(1, 1)]
	public string desc;

	[OnmyoEffects]
	public string effect;
	public int	param1;
	public int	param2;

	public GameObject	fxPrefab;


	public string simpleText {
		get {
			return desc
				.Replace("[p1]", param1.ToString ())
				.Replace("[p2]", param2.ToString ());
		}
	}

	/// <summary>
	/// Turns each 。 into a line break and trims trailing breaks: "A[p1]。B。" with param1 5 becomes
	/// "A5\nB".
	/// </summary>
	public string descriptionText {
		get {
			return desc
				.Replace("[p1]", param1.ToString ())
				.Replace("[p2]", param2.ToString ())
				.Replace("。", "\n")
				.TrimEnd ('\n');
		}
	}
}

[System.Serializable]
public class OnmyoDama
{
	public int	yin;
	public int	yan;

	public OnmyoDama(int yin, int yan) {
		this.yin = yin;
		this.yan = yan;
	}

	/// <summary>
	/// Returns a separate instance, so later changes to the copy leave this one as it was.
	/// </summary>
	public OnmyoDama Clone() {
		return new OnmyoDama (yin, yan);
	}

	/// <summary>
	/// Overwrites both fields in place, keeping this object's identity for anyone holding a
	/// reference to it.
	/// </summary>
	public void Apply (OnmyoDama src) {
		yin = src.yin;
		yan = src.yan;
	}

	[System.Serializable]
	public class Settings
	{
		public int YIN = -1;
		public int YAN = -1;
	}
}

public class OnmyoDB : ScriptableObject
{
	public OnmyoData[] dbYin;
	public OnmyoData[] dbYan;
}

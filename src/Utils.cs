/*
 * Small helpers: shortcuts that instantiate and fetch a component, NGUI label and object upkeep,
 * colours from 0 to 255 values, and an animated run of dots.
 */
using UnityEngine;

namespace JALDADOR
{
	/// <summary>
	/// ゲーム全体で使う小物の関数群.
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// オーバーレイ色なし (白の透明).
		/// </summary>
		public static readonly Color clearWhite = new Color(1f, 1f, 1f, 0f);

		public static void Log(object message)
		{
			Debug.Log(message);
		}

		public static T Instantiate<T>(GameObject prefab) where T : Component
		{
			return Object.Instantiate(prefab).GetComponent<T>();
		}

		public static T Instantiate<T>(GameObject prefab, Vector3 position, Quaternion rotation) where T : Component
		{
			return Object.Instantiate(prefab, position, rotation).GetComponent<T>();
		}

		public static T Instantiate<T>(T original) where T : Component
		{
			// Cloning a component clones its whole GameObject and returns the copy's component.
			return Object.Instantiate(original);
		}

		/// <summary>
		/// ラベルの幅をテキストに合わせる。ただし maxWidth を超えない (超える分は縮めて表示).
		/// </summary>
		public static void AdjustLabelWidth(UILabel label, float maxWidth)
		{
			float width = 0f;
			foreach (char c in label.text ?? "")
			{
				// 半角は全角の半分の幅
				width += c < 0x100 ? label.fontSize * 0.5f : label.fontSize;
			}
			label.width = Mathf.CeilToInt(Mathf.Min(width, maxWidth));
		}

		/// <summary>
		/// NGUI のリスト項目を即座にレイアウトから外してから破棄する.
		/// </summary>
		public static void DestroyNguiObject(GameObject go)
		{
			go.transform.SetParent(null, false);
			// Destroy is deferred to the end of the frame, so unparenting and deactivating keep
			// the object out of this frame's layout.
			go.SetActive(false);
			Object.Destroy(go);
		}

		public static Color ColorRGB(int r, int g, int b)
		{
			return new Color(r / 255f, g / 255f, b / 255f, 1f);
		}

		/// <summary>
		/// 時間とともに 0 から max 個まで増える「...」.
		/// </summary>
		public static string Dots(int max)
		{
			// Adds one dot per half second. With max 3 at 1.7 s, (int)3.4 = 3 and 3 % 4 gives
			// three dots, and the cycle repeats every 2 seconds.
			return new string('.', (int)(Time.realtimeSinceStartup * 2f) % (max + 1));
		}
	}
}

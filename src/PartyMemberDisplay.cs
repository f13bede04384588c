/*
 * Read-only card for one character: face, one rank star, fitted name and special-skill name. Awake
 * records the designed label widths, so each Setup fits text to those widths rather than to a
 * width left by an earlier call. The second Setup takes plain values and turns all stars off.
 */
using UnityEngine;

public class PartyMemberDisplay : MonoBehaviour
{
	public UITexture faceIcon;
	public UILabel charName;
	public GameObject[] stars;
	public UILabel specaName;

	int defaultCharNameWidth;
	int defaultSpecaNameWidth;

	void Awake()
	{
		defaultCharNameWidth = charName.width;
		defaultSpecaNameWidth = specaName.width;
	}

	public void Setup(CharStatus status)
	{
		faceIcon.mainTexture = status.faceIcon;

		for (int i = 0; i < stars.Length; i++)
		{
			stars[i].SetActive(false);
		}
		// Rank 1 lights stars[0] and rank 3 lights stars[2]; rank 0 shows no star.
		if (status.charID.rank > 0)
		{
			int index = status.charID.rank - 1;
			stars[index].SetActive(true);
		}

		charName.text = status.charName;
		JALDADOR.Utils.AdjustLabelWidth(charName, defaultCharNameWidth);

		if (status.specaPrefab)
		{
			string specaNameString = status.specaPrefab.specaName;
			specaName.text = specaNameString;
			// A name ending in the full-width closing bracket (U+300D) moves 4 units right; an
			// empty name stays at zero.
			specaName.transform.localPosition =
				(!string.IsNullOrEmpty(specaNameString) && specaNameString [specaNameString.Length - 1] == '\u300D') ? Vector3.right * 4 : Vector3.zero;
		}
		else
		{
			specaName.text = "なし";
			specaName.transform.localPosition = Vector3.zero;
		}
		JALDADOR.Utils.AdjustLabelWidth(specaName, defaultSpecaNameWidth);
	}

	public void Setup(Texture2D icon, string charNameStr, string specaNameStr)
	{
		faceIcon.mainTexture = icon;

		for (int i = 0; i < stars.Length; i++)
		{
			stars[i].SetActive(false);
		}

		charName.text = charNameStr;
		JALDADOR.Utils.AdjustLabelWidth(charName, defaultCharNameWidth);

		specaName.text = specaNameStr;
		specaName.transform.localPosition = Vector3.zero;
		JALDADOR.Utils.AdjustLabelWidth(specaName, defaultSpecaNameWidth);
	}
}

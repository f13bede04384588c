/*
 * Shows one row of the saved-party list. Setup fills the name and, per member, the face, the name,
 * one rank star and the speca name. A click loads the deck into PartyMenu, and Delete removes it
 * from the save data and from the list.
 */
using UnityEngine;

public class PartySavedItem : MonoBehaviour {
	public UILabel partyName;
	public UITexture[] faceIcon;
	public UILabel[] charName;
	public GameObject[] stars;
	public UILabel[] specaName;

	PartyMenu menu;
	DeckData data;
	
	public void Setup(PartyMenu menu, DeckData data) {
		this.menu = menu;
		this.data = data;
		partyName.text = data.name;
		for (int i = 0; i < data.member.Length; i++) {
			var status = menu.battleData.charDB.GetCharStatus(data.member[i]);
			faceIcon[i].mainTexture = status.faceIcon;
			// The width is read before the text changes and is then passed to AdjustLabelWidth.
			var charNameWidth = charName[i].width;
			charName[i].text = status.charName;
			JALDADOR.Utils.AdjustLabelWidth(charName[i], charNameWidth);
			// Three stars per member; rank r lights index i*3 + r - 1, so member 2 at rank 3
			// lights star 8, and rank 0 lights none.
			if (status.charID.rank > 0) {
				stars[i * 3 + (status.charID.rank - 1)].SetActive(true);
			}

			const char CLOSING_BRACKET = (char) 12301;
			var specaNameWidth = specaName[i].width;
			var specaNameText = status.specaPrefab.specaName;
			specaName[i].text = specaNameText;
			specaName[i].transform.localPosition
				= (specaNameText[specaNameText.Length - 1] == CLOSING_BRACKET) ? Vector3.right * 4 : Vector3.zero;
			JALDADOR.Utils.AdjustLabelWidth(specaName[i], specaNameWidth);
		}
	}

	/// <summary>
	/// Save data is updated and written before the row leaves the grid and is destroyed.
	/// </summary>
	public void Delete() {
		SoundManager.CancelSE();
		SaveData.DeleteSavedParty(data);
		SaveData.Save();
		menu.savedPartyList.RemoveChild(transform);
		Destroy(gameObject);
	}
	
	void OnClick() {
		menu.LoadDeck(data);
	}
}

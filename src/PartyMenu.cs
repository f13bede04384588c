/*
 * Runs the party-building screen, where currentDeck holds one character id per slot and slot i
 * belongs to party i / 2. Start fills currentDeck, either from the last saved party or, when
 * building a challenge enemy, from battleData.member 6 to 11, then creates a panel for each
 * unlocked playable character and places the ones already in the deck. SetMember and SwapMember
 * move panels between memberGrid and the slots, keep currentDeck in step, and call
 * UpdatePartyStatus for each touched party. A separate detail view loads a texture asynchronously.
 * Save, load, Decide and Back go through SaveData and change scene by game mode.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class PartyMenu : MonoBehaviour {
	/// <summary>
	/// Colour of the total cost label while the deck is above DeckData.TotalCostLimit.
	/// </summary>
	static readonly Color OverCostColor = JALDADOR.Utils.ColorRGB(255, 48, 0);

	public BattleData battleData;
	public GameObject memberPanelPrefab;
	public GameObject savedPartyPrefab;
	public UIButton onmyoBuildButton;
	
	public GameObject mask;

	public PartyMemberSlot outsideMemberSlot;
	public PartyMemberSlot[] memberSlot;
	public PartyMemberStatusPanel memberStatusPanel;
	public UITexture memberStatusFaceIcon;
	public UILabel memberStatusSpecaName;
	public UILabel memberStatusSpecaCost;
	public UILabel memberStatusCharName;
	public PartyMemberStatusPanel[] partyStatusPanel;
	public UILabel totalCost;
	public PartyMemberGrid memberGrid;

	public GameObject savedParty;
	public GameObject saveDialog;
	public UIGrid savedPartyList;
	public UIInput partyNameInput;

	public UITexture detailPanel;
	public UITweener detailTween;
	public UILabel detailSpecaName;
	public UILabel detailSpecaDesc;
	public UILabel detailSpecaCost;
	public PartyMemberStatusPanel detailStatusPanel;
	public SpecaAreaRenderer detailSpecaArea;
	public Transform detailSpecaAreaRoot;
	public UISprite detailSpecaSwitch;
	public UILabel detailFlavorText;

	public AudioClip slotSE;
	public AudioClip switchSE;
	
	/// <summary>
	/// The label's starting colour, read in Start before any UpdatePartyStatus call, so it can be
	/// restored once the total drops back to the limit.
	/// </summary>
	Color totalCostColor;
	/// <summary>
	/// Zero means not read yet; on the first SelectMember it takes the label's width, and that same
	/// cached value is passed to AdjustLabelWidth on every later call.
	/// </summary>
	int memberStatusSpecaNameWidth;
	
	/// <summary>
	/// False while the detail view shows specaPrefab, true while it shows specaPrefabAlt; every new
	/// detail load resets it to false.
	/// </summary>
	bool isAlternative = false;
	/// <summary>
	/// Set by ShowDetail and read both by the loading coroutine and by SwitchSpecaDetail.
	/// </summary>
	CharStatus displayedStatus;
	/// <summary>
	/// Cached the same way as memberStatusSpecaNameWidth, on the first SetupSpecaDetail call.
	/// </summary>
	int detailSpecaNameWidth;

	/// <summary>
	/// Holds the running detail load; ShowDetail stops it before starting another, so only the
	/// latest request can fill the panel.
	/// </summary>
	IEnumerator loadCoroutine;

	/// <summary>
	/// Shows memberStatusPanel for one member: each PartyMemberSelected child gets the raw status,
	/// and the stat panel gets a BattleActor.Status built from it, with small icons.
	/// </summary>
	public void SelectMember(PartyMemberPanel member) {
		if (memberStatusSpecaNameWidth == 0) {
			memberStatusSpecaNameWidth = memberStatusSpecaName.width;
		}
		memberStatusPanel.gameObject.SetActive(true);
		foreach (PartyMemberSelected selected in memberStatusPanel.GetComponentsInChildren<PartyMemberSelected>()) {
			selected.Setup(member.status);
		}
		memberStatusPanel.Setup(new BattleActor.Status(member.status), false);
		memberStatusFaceIcon.mainTexture = member.status.faceIcon;
		memberStatusCharName.text = member.status.charName;
		if (member.status.specaPrefab) {
			// The speca name is shifted 4 units right when it ends with this character, otherwise
			// it sits at zero; the empty check avoids reading the last character of an empty
			// string.
			const char CLOSING_BRACKET = (char) 12301;
			string specaName = member.status.specaPrefab.specaName;
			memberStatusSpecaName.text = specaName;
			if (!string.IsNullOrEmpty(specaName)) {
				memberStatusSpecaName.transform.localPosition
					= (specaName[specaName.Length - 1] == CLOSING_BRACKET) ? Vector3.right * 4 : Vector3.zero;
			}
			JALDADOR.Utils.AdjustLabelWidth(memberStatusSpecaName, memberStatusSpecaNameWidth);
			memberStatusSpecaCost.text = member.status.specaPrefab.cost.ToString();
		} else {
			// With no speca prefab, a fixed name at position zero and a cost of "0" are shown.
			memberStatusSpecaName.text = "なし";
			memberStatusSpecaName.transform.localPosition = Vector3.zero;
			JALDADOR.Utils.AdjustLabelWidth(memberStatusSpecaName, memberStatusSpecaNameWidth);
			memberStatusSpecaCost.text = "0";
		}
	}

	/// <summary>
	/// Member entries are indexed by slot; Start refreshes parties 0 to 2 and Decide copies six
	/// entries, so slots 0 to 5 form three pairs.
	/// </summary>
	DeckData currentDeck;

	/// <summary>
	/// index &gt;= 0 puts member in that slot, and -1 sends it back to the grid. If the member
	/// already held a slot, that slot is cleared and its party refreshed first. For example, moving
	/// from slot 1 to slot 4 clears slot 1, refreshes party 0, fills slot 4, then refreshes party
	/// 2.
	/// </summary>
	public void SetMember(int index, PartyMemberPanel member) {
		if (member && member.slotID >= 0) {
			currentDeck.member[member.slotID].Apply(null);
			UpdatePartyStatus(member.slotID / 2);
		}
		if (index >= 0) {
			// Any slotted character of the same CharType is sent back to the grid before this one
			// is placed.
			RejectSameTypeChar(member.status.charID.type);
			memberGrid.RemoveChild(member);
			member.Expand();
			member.transform.SetParent(memberSlot[index].transform, false);
			member.transform.localPosition = Vector3.zero;
			NGUITools.MarkParentAsChanged(member.gameObject);
			currentDeck.member[index].Apply(member.status.charID);
			UpdatePartyStatus(index / 2);
		} else {
			member.Shrink();
			// The panel is sent messages as if it were dragged and dropped on memberGrid's object
			// before it rejoins the grid.
			member.SendMessage("StartDragging");
			member.SendMessage("StopDragging", memberGrid.gameObject);
			memberGrid.AddChild(member);
		}
		// slotID is set last; -1 marks a panel that sits in the grid.
		member.slotID = index;
	}

	/// <summary>
	/// If both panels hold slots, they trade places and deck entries. If only one holds a slot,
	/// that one goes to the grid and the other takes its slot. For example, slot1 = 3 and slot2 =
	/// -1 sends member1 to the grid, puts member2 in slot 3 and refreshes party 1.
	/// </summary>
	public void SwapMember(PartyMemberPanel member1, PartyMemberPanel member2) {
		int slot1 = member1.slotID;
		int slot2 = member2.slotID;
		if (slot1 >= 0 && slot2 >= 0) {
			member1.Expand();
			member1.transform.SetParent(memberSlot[slot2].transform, false);
			member1.transform.localPosition = Vector3.zero;
			NGUITools.MarkParentAsChanged(member1.gameObject);
			member2.Expand();
			member2.transform.SetParent(memberSlot[slot1].transform, false);
			member2.transform.localPosition = Vector3.zero;
			NGUITools.MarkParentAsChanged(member2.gameObject);
			currentDeck.member[slot1].Apply(member2.status.charID);
			currentDeck.member[slot2].Apply(member1.status.charID);
			var partyID1 = slot1 / 2;
			var partyID2 = slot2 / 2;
			// Slots 2 and 3 are both in party 1, so that party is refreshed only once.
			if (partyID1 != partyID2) {
				UpdatePartyStatus(partyID1);
				UpdatePartyStatus(partyID2);
			} else {
				UpdatePartyStatus(partyID1);
			}
		} else if (slot1 >= 0) {
			RejectSameTypeChar(member2.status.charID.type);
			member1.Shrink();
			member1.SendMessage("StartDragging");
			member1.SendMessage("StopDragging", memberGrid.gameObject);
			memberGrid.AddChild(member1);
			memberGrid.RemoveChild(member2);
			member2.Expand();
			member2.transform.SetParent(memberSlot[slot1].transform, false);
			member2.transform.localPosition = Vector3.zero;
			NGUITools.MarkParentAsChanged(member2.gameObject);
			currentDeck.member[slot1].Apply(member2.status.charID);
			UpdatePartyStatus(slot1 / 2);
		} else if (slot2 >= 0) {
			RejectSameTypeChar(member1.status.charID.type);
			member2.Shrink();
			member2.SendMessage("StartDragging");
			member2.SendMessage("StopDragging", memberGrid.gameObject);
			memberGrid.AddChild(member2);
			memberGrid.RemoveChild(member1);
			member1.Expand();
			member1.transform.SetParent(memberSlot[slot2].transform, false);
			member1.transform.localPosition = Vector3.zero;
			NGUITools.MarkParentAsChanged(member1.gameObject);
			currentDeck.member[slot2].Apply(member1.status.charID);
			UpdatePartyStatus(slot2 / 2);
		}
		// The slot IDs are exchanged in every case; two grid panels both keep -1.
		member1.slotID = slot2;
		member2.slotID = slot1;
	}
	
	/// <summary>
	/// Finds the first deck entry with the given type. If a panel sits under that slot, it goes
	/// back to the grid through SetMember(-1); with no match or no panel, nothing happens.
	/// </summary>
	void RejectSameTypeChar(CharType type) {
		int existingIndex = System.Array.FindIndex(currentDeck.member, id => id.type == type);
		if (existingIndex >= 0) {
			var member = memberSlot[existingIndex].GetComponentInChildren<PartyMemberPanel>();
			if (member) {
				SetMember(-1, member);
			}
		}
	}
	
	/// <summary>
	/// Party p reads slots 2p and 2p+1. An empty pair clears the panel, one filled slot gives a
	/// single-character status, and two use the two-argument constructor.
	/// </summary>
	void UpdatePartyStatus(int partyID) {
		var charStatus0 = battleData.charDB.GetCharStatus(currentDeck.member[(partyID) * 2]);
		var charStatus1 = battleData.charDB.GetCharStatus(currentDeck.member[(partyID) * 2 + 1]);
		if (charStatus0 == null && charStatus1 == null) {
			partyStatusPanel[partyID].Setup(null, false);
		} else if (charStatus0 == null) {
			partyStatusPanel[partyID].Setup(new BattleActor.Status(charStatus1), false);
		} else if (charStatus1 == null) {
			partyStatusPanel[partyID].Setup(new BattleActor.Status(charStatus0), false);
		} else {
			partyStatusPanel[partyID].Setup(new BattleActor.Status(charStatus0, charStatus1), false);
		}
		
		// The total covers every slot, and a slot with no status counts 0, so costs of 30 and 25
		// with all other slots empty give 55.
		var totalCostValue = currentDeck.member.Sum(id => {
			var status = battleData.charDB.GetCharStatus(id);
			return (status != null) ? status.cost : 0;
		});
		totalCost.text = totalCostValue.ToString();
		if (totalCostValue > DeckData.TotalCostLimit) {
			totalCost.color = OverCostColor;
		} else {
			totalCost.color = totalCostColor;
		}
	}

	/// <summary>
	/// A non-playable character only plays the notice sound; otherwise any running load is stopped
	/// and a new one begins.
	/// </summary>
	public void ShowDetail(CharStatus status) {
		if (!status.charID.isPlayable) {
			SoundManager.NoticeSE();
			return;
		}
		
		SoundManager.DecideSE();
		if (loadCoroutine != null) {
			StopCoroutine(loadCoroutine);
		}
		displayedStatus = status;
		loadCoroutine = LoadDetailTexture();
		StartCoroutine(loadCoroutine);
	}
	
	/// <summary>
	/// Polls the async load once per frame. If no asset comes back, it exits with the panel
	/// unchanged and loadCoroutine still set. On success it resets the view to the main speca
	/// (switch at 90 degrees), shows the switch only when an alternative exists, then plays the
	/// tween and enables the collider.
	/// </summary>
	IEnumerator LoadDetailTexture() {
		var req = Resources.LoadAsync<Texture2D>(displayedStatus.detailTexturePath);
		while (!req.isDone) yield return null;
		if (req.asset == null) yield break;
		
		detailPanel.mainTexture = (Texture2D) req.asset;
		isAlternative = false;
		detailSpecaSwitch.transform.rotation = Quaternion.Euler(0, 0, 90);
		SetupSpecaDetail(displayedStatus.specaPrefab);
		detailSpecaSwitch.gameObject.SetActive(displayedStatus.specaPrefabAlt != null);
		detailFlavorText.text = displayedStatus.detailFlavorText;
		detailStatusPanel.Setup(new BattleActor.Status(displayedStatus), true);
		detailTween.PlayForward();
		detailPanel.GetComponent<Collider2D>().enabled = true;
		loadCoroutine = null;
	}
	
	/// <summary>
	/// Toggles between the two specas; the switch sprite turns to -90 degrees for the alternative
	/// and back to 90 degrees for the main one.
	/// </summary>
	public void SwitchSpecaDetail() {
		SoundManager.PlaySE(switchSE);
		isAlternative = !isAlternative;
		if (isAlternative) {
			detailSpecaSwitch.transform.rotation = Quaternion.Euler(0, 0, -90);
			SetupSpecaDetail(displayedStatus.specaPrefabAlt);
		} else {
			detailSpecaSwitch.transform.rotation = Quaternion.Euler(0, 0, 90);
			SetupSpecaDetail(displayedStatus.specaPrefab);
		}
	}
	
	/// <summary>
	/// A null speca shows the fixed name with empty description and cost; the area renderer still
	/// gets the null speca.
	/// </summary>
	void SetupSpecaDetail(SpecaBehaviour speca) {
		if (detailSpecaNameWidth == 0) {
			detailSpecaNameWidth = detailSpecaName.width;
		}
		const char CLOSING_BRACKET = (char) 12301;
		string specaName = speca ? speca.specaName : "なし";
		detailSpecaName.text = specaName;
		detailSpecaName.transform.localPosition
			= (specaName[specaName.Length - 1] == CLOSING_BRACKET) ? Vector3.right * 4 : Vector3.zero;
		JALDADOR.Utils.AdjustLabelWidth(detailSpecaName, detailSpecaNameWidth);
		detailSpecaDesc.text = speca ? speca.specaDesc : "";
		detailSpecaCost.text = speca ? speca.cost.ToString() : "";
		detailSpecaArea.SetSpeca(speca, detailSpecaAreaRoot);
	}

	/// <summary>
	/// Plays the show tween backwards and disables the panel's Collider2D, reversing what
	/// LoadDetailTexture turned on.
	/// </summary>
	public void HideDetail() {
		SoundManager.CancelSE();
		detailTween.PlayReverse();
		detailPanel.GetComponent<Collider2D>().enabled = false;
	}
	
	/// <summary>
	/// The texture is unloaded only when the panel's local x is below 0. The reference is cleared
	/// before UnloadAsset is called.
	/// </summary>
	public void OnFinishHideDetail() {
		if (detailPanel.transform.localPosition.x < 0) {
			var tex = detailPanel.mainTexture;
			detailPanel.mainTexture = null;
			Resources.UnloadAsset(tex);
		}
	}

	/// <summary>
	/// True only in SingleChallenge with the Player2 controller. In that mode the deck is read from
	/// and written to battleData.member 6 to 11, a cost overrun is accepted, saving is refused, and
	/// the last party is left alone.
	/// </summary>
	bool isBuildingEnemyParty {
		get {
			return battleData.gameMode == BattleData.GameMode.SingleChallenge
				&& battleData.controllerType == BattleData.ControllerType.Player2;
		}
	}

	/// <summary>
	/// NoError passes, and CostOver passes only for an enemy party. Any other result shows a dialog
	/// or falls through, and returns false.
	/// </summary>
	bool ValidateCurrentDeck() {
		switch (currentDeck.Validate(battleData.charDB)) {
		case DeckError.NoError:
			return true;
			
		case DeckError.CostOver:
			if (isBuildingEnemyParty) {
				return true;
			} else {
				SoundManager.NoticeSE();
				SystemMenu.ShowDialog("コストオーバー", "パーティの合計コストを 120 以下にして下さい。");
			}
			break;
			
		case DeckError.NotEnough:
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("メンバー不足", "パーティは必ず６人で組んで下さい。");
			break;
		}
		return false;
	}
	
	/// <summary>
	/// The checks run in order: demo, enemy party, deck validity, duplicate. Only if all pass does
	/// the save dialog open, with an empty, focused name field.
	/// </summary>
	public void SaveDeck() {
		if (Version.isDemo) {
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("使用不可能", "体験版では使用できません");
			return;
		}
		if (isBuildingEnemyParty) {
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("保存できません", "チャレンジモードの敵パーティは保存できません。");
			return;
		}
		if (!ValidateCurrentDeck()) {
			return;
		}
		
		var existing = SaveData.FindSavedParty(currentDeck);
		if (existing != null) {
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("保存済み", "既に同じ組み合わせのパーティが保存されています。\n" +
						  "パーティ名：" + existing.name);
			return;
		}
		
		SoundManager.DecideSE();
		mask.SetActive(true);
		savedParty.SetActive(false);
		saveDialog.SetActive(true);
		partyNameInput.value = "";
		partyNameInput.isSelected = true;
	}

	/// <summary>
	/// A name longer than DeckData.DeckNameLength is cut to that length; with a limit of 10, a
	/// 14-character name keeps its first 10 characters. The deck is saved and written to storage
	/// before a list row is added for currentDeck.Clone().
	/// </summary>
	public void ExecuteSaveDeck() {
		string partyName = partyNameInput.value;
		if (partyName.Length > DeckData.DeckNameLength) {
			partyName = partyName.Substring(0, DeckData.DeckNameLength);
		}
		partyNameInput.value = "";
		currentDeck.name = partyName;
		SaveData.SaveParty(currentDeck);
		SaveData.Save();
		var item = NGUITools.AddChild(savedPartyList.gameObject, savedPartyPrefab).GetComponent<PartySavedItem>();
		item.Setup(this, currentDeck.Clone());
		savedPartyList.Reposition();
		SoundManager.SelectSE();
		// An empty name gets the generic notification without the name.
		if (!string.IsNullOrEmpty(partyName)) {
			SystemMenu.Notify("パーティ「" + partyName + "」を保存しました");
		} else {
			SystemMenu.Notify("パーティを保存しました");
		}
		mask.SetActive(false);
		savedParty.SetActive(false);
		saveDialog.SetActive(false);
	}

	public void CancelSaveDeck() {
		SoundManager.CancelSE();
		mask.SetActive(false);
		savedParty.SetActive(false);
		saveDialog.SetActive(false);
	}

	public void OpenSave() {
		if (Version.isDemo) {
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("使用不可能", "体験版では使用できません");
			return;
		}
		SoundManager.DecideSE();
		mask.SetActive(true);
		savedParty.SetActive(true);
		saveDialog.SetActive(false);
	}

	/// <summary>
	/// A null deck means the list was cancelled. Otherwise every slotted panel goes back to the
	/// grid first, then each saved id is placed in its own slot; an id with no panel is logged and
	/// its slot stays empty.
	/// </summary>
	public void LoadDeck(DeckData data) {
		mask.SetActive(false);
		savedParty.SetActive(false);
		saveDialog.SetActive(false);
		if (data == null) {
			// Cancel
			SoundManager.CancelSE();
			return;
		}
		
		SoundManager.PlaySE(slotSE);
		foreach (var member in memberSlot.Select(slot => slot.GetComponentInChildren<PartyMemberPanel>()).Where(member => member != null)) {
			SetMember(-1, member);
		}
		for (int i = 0; i < data.member.Length; i++) {
			var member = memberGrid.FindChild(data.member[i]);
			if (member != null) {
				SetMember(i, member);
			} else {
				Debug.LogError("Saved party member not found. " + data.member[i]);
			}
		}
	}

	/// <summary>
	/// After validation, an enemy party fills battleData.member 6 to 11. A player party fills 0 to
	/// 5 only in SingleChallenge, and is always stored as lastSelectedParty. The next scene depends
	/// on the game mode.
	/// </summary>
	public void Decide() {
		if (!ValidateCurrentDeck()) {
			return;
		}
		
		if (isBuildingEnemyParty) {
			for (int i = 0; i < 6; i++) {
				battleData.member[6 + i] = battleData.charDB.GetCharIndex(currentDeck.member[i]);
			}
		} else {
			if (battleData.gameMode == BattleData.GameMode.SingleChallenge) {
				for (int i = 0; i < 6; i++) {
					battleData.member[i] = battleData.charDB.GetCharIndex(currentDeck.member[i]);
				}
			}
			SaveData.lastSelectedParty = currentDeck;
			SaveData.Save();
		}
		SoundManager.DecideSE();
		switch (battleData.gameMode) {
		case BattleData.GameMode.SingleScenario:
			StageDB.GotoScene("PreMatch");
			break;
		case BattleData.GameMode.SingleChallenge:
			StageDB.GotoScene("Challenge");
			break;
		case BattleData.GameMode.MultiIPMatch:
		case BattleData.GameMode.MultiLobbyMatch:
			StageDB.GotoScene("Room");
			break;
		default:
			StageDB.GotoScene("Title");
			break;
		}
	}

	/// <summary>
	/// Runs no validation; it stores the deck unless it is an enemy party. It differs from Decide
	/// only for SingleScenario, which returns to "Scenario" instead of "PreMatch".
	/// </summary>
	public void Back() {
		SoundManager.CancelSE();
		if (!isBuildingEnemyParty) {
			SaveData.lastSelectedParty = currentDeck;
			SaveData.Save();
		}
		switch (battleData.gameMode) {
		case BattleData.GameMode.SingleScenario:
			StageDB.GotoScene("Scenario");
			break;
		case BattleData.GameMode.SingleChallenge:
			StageDB.GotoScene("Challenge");
			break;
		case BattleData.GameMode.MultiIPMatch:
		case BattleData.GameMode.MultiLobbyMatch:
			StageDB.GotoScene("Room");
			break;
		default:
			StageDB.GotoScene("Title");
			break;
		}
	}
	
	/// <summary>
	/// Refused in the demo, and refused with a dialog until SaveData reports the feature unlocked;
	/// otherwise it opens the "Onmyo" scene.
	/// </summary>
	public void OnmyoBuild() {
		if (Version.isDemo) {
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("使用不可能", "体験版では使用できません");
			return;
		}
		if (!SaveData.IsOnmyoBuildUnlocked()) {
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("選択不可能", "陰陽玉編集は、シナリオ「永花の章」のチャプター１を\n" +
			                      "クリアして、陰陽玉を手に入れてからでなければ選択で\nきません。");
		} else {
			SoundManager.DecideSE();
			StageDB.GotoScene("Onmyo");
		}
	}

	/// <summary>
	/// currentDeck must exist before any member panel is created, because SetMember writes into it.
	/// totalCostColor must be read before the UpdatePartyStatus calls below.
	/// </summary>
	void Start() {
		SoundManager.StartDefaultBGM();
		FadeManager.Fade(Color.clear);
		if (!SaveData.IsOnmyoBuildUnlocked()) {
			onmyoBuildButton.defaultColor = Color.gray;
			onmyoBuildButton.hover = Color.gray;
			onmyoBuildButton.pressed = Color.gray;
		}
		if (isBuildingEnemyParty) {
			onmyoBuildButton.gameObject.SetActive(false);
			// An empty deck is filled only from enemy entries that charDB reports as valid; the
			// other slots stay empty.
			currentDeck = new DeckData();
			for (int i = 0; i < 6; i++) {
				var charIndex = battleData.member[6 + i];
				if (battleData.charDB.isValid(charIndex)) {
					var charID = battleData.charDB.db[charIndex].charID;
					currentDeck.member[i].Apply(charID);
				}
			}
		} else {
			currentDeck = SaveData.lastSelectedParty;
		}
		memberStatusPanel.gameObject.SetActive(false);
		outsideMemberSlot.GetComponent<Collider2D>().enabled = false;
		detailTween.ResetToBeginning();
		totalCostColor = totalCost.color;
		// Only unlocked playable characters get a panel, and each one found in the deck is placed
		// in its slot.
		foreach (var charStatus in battleData.charDB.allPlayableChar) {
			if (!SaveData.IsCharUnlocked(charStatus.charID)) continue;
			
			var memberObj = NGUITools.AddChild(memberGrid.gameObject, memberPanelPrefab);
			var member = memberObj.GetComponent<PartyMemberPanel>();
			member.Setup(this, -1, charStatus);
			memberGrid.AddChildInit(member);
			var deckMemberIndex = System.Array.FindIndex(currentDeck.member, id => charStatus.charID.Equals(id));
			if (deckMemberIndex >= 0) {
				SetMember(deckMemberIndex, member);
			}
		}
		memberGrid.Reposition();
		UpdatePartyStatus(0);
		UpdatePartyStatus(1);
		UpdatePartyStatus(2);
		var count = SaveData.savedPartyCount;
		for (int i = 0; i < count; i++) {
			var deckData = SaveData.GetSavedParty(i);
			var itemObj = NGUITools.AddChild(savedPartyList.gameObject, savedPartyPrefab);
			var item = itemObj.GetComponent<PartySavedItem>();
			item.Setup(this, deckData);
		}
		savedPartyList.Reposition();
	}
	
	/// <summary>
	/// The texture reference is dropped first, so the detail texture is no longer held by the panel
	/// when unused assets are unloaded.
	/// </summary>
	void OnDestroy() {
		detailPanel.mainTexture = null;
		Resources.UnloadUnusedAssets();
	}
}

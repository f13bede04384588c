/*
 * Draggable member of the party screen with two layouts: a full panel and a compact list row.
 * rootWidget is resized to match whichever layout is active. A negative slotID means the panel
 * sits outside the party and uses the row layout. Left-button clicks, double-clicks, drags and
 * drops go to PartyMenu. A right click (touch ID -2) on a slotted panel removes it. Setup must run
 * first, because every handler uses the stored menu.
 */
using UnityEngine;

public class PartyMemberPanel : MonoBehaviour
{
	public UIWidget rootWidget;
	public UIWidget memberPanleRoot;
	public UITexture faceIcon;
	public UILabel charName;
	public GameObject[] stars;
	public UILabel specaName;
	public UIWidget listItemRoot;
	public UILabel listCostLabel;
	public UILabel listStatLabel;
	public UILabel listCharName;
	public GameObject[] listStars;

	PartyMenu menu;
	/// <summary>
	/// -1 means outside the party; a non-negative value is the party slot passed to SetMember.
	/// </summary>
	public int slotID = -1;

	public CharStatus status
	{
		get; private set;
	}

	public void Setup(PartyMenu menu, int slotID, CharStatus status)
	{
		// 参照を保持
		this.menu = menu;

		this.slotID = slotID;
		this.status = status;

		// 顔アイコン画像の設定
		faceIcon.mainTexture = status.faceIcon;

		// ランク表示をオン
		if (status.charID.rank > 0)
		{
			// Rank 2 lights stars[1] and listStars[1].
			int index = status.charID.rank - 1;
			stars[index].SetActive(true);
			listStars[index].SetActive(true);
		}

		// キャラ名の幅を退避
		int charNameWidth = charName.width;
		// 名前ラベルの表示テキストを更新
		charName.text = status.charName;
		// 幅調整アダプタを適用
		JALDADOR.Utils.AdjustLabelWidth(charName, charNameWidth);

		// コスト値
		listCostLabel.text = status.cost.ToString();

		// ステータス値
		listStatLabel.text = status.HP.ToString();
		// The stat value is fitted to a fixed width of 38.
		JALDADOR.Utils.AdjustLabelWidth(listStatLabel, 38);

		// 簡易表示テキストを更新
		int listCharNameWidth = listCharName.width;
		listCharName.text = status.charName;
		// 幅調整アダプタを適用
		JALDADOR.Utils.AdjustLabelWidth(listCharName, listCharNameWidth);

		// 特技プレハブの指定がある場合、特技名を表示する
		if (status.specaPrefab)
		{
			int specaNameWidth = specaName.width;

			string specaNameString = status.specaPrefab.specaName;
			specaName.text = specaNameString;
			// An empty name keeps the label's current position.
			if (!string.IsNullOrEmpty(specaNameString))
			{
				specaName.transform.localPosition =
					(specaNameString[specaNameString.Length - 1] == '\u300D') ? Vector3.right * 4 : Vector3.zero;
			}
			JALDADOR.Utils.AdjustLabelWidth(specaName, specaNameWidth);
		}
		else
		{
			int specaNameWidth = specaName.width;

			specaName.text = "なし";
			specaName.transform.localPosition = Vector3.zero;

			JALDADOR.Utils.AdjustLabelWidth(specaName, specaNameWidth);
		}

		// Panels outside the party start in the list-row layout.
		if (slotID < 0)
		{
			Shrink();
		}
	}

	public void Shrink()
	{
		memberPanleRoot.gameObject.SetActive(false);
		listItemRoot.gameObject.SetActive(true);
		rootWidget.width = listItemRoot.width;
		rootWidget.height = listItemRoot.height;
	}

	public void Expand()
	{
		memberPanleRoot.gameObject.SetActive(true);
		listItemRoot.gameObject.SetActive(false);
		rootWidget.width = memberPanleRoot.width;
		rootWidget.height = memberPanleRoot.height;
	}

	void OnClick()
	{
		// -1 is the left button and -2 the right button.
		if (UICamera.currentTouchID == -1)
		{
			menu.SelectMember(this);
		}
		else if (UICamera.currentTouchID == -2)
		{
			if (slotID >= 0)
			{
				SoundManager.CancelSE();
				// Slot -1 takes the member out of the party.
				menu.SetMember(-1, this);
				menu.memberStatusPanel.gameObject.SetActive(false);
			}
		}
	}

	void OnDoubleClick()
	{
		if (UICamera.currentTouchID == -1)
		{
			menu.ShowDetail(status);
		}
	}

	void OnDragStart()
	{
		if (UICamera.currentTouchID != -1) return;

		// A list row grows to the full panel while it is dragged.
		if (slotID < 0)
		{
			Expand();
		}
		menu.SelectMember(this);
		// The outside area can receive drops only during a drag; OnDragEnd turns its collider off
		// again.
		menu.outsideMemberSlot.GetComponent<Collider2D>().enabled = true;
	}

	void OnDragOver(GameObject other)
	{
	}

	void OnDragOut(GameObject other)
	{
	}

	void OnDragEnd()
	{
		if (UICamera.currentTouchID != -1) return;

		Shrink();
		menu.outsideMemberSlot.GetComponent<Collider2D>().enabled = false;
	}

	void OnDrop(GameObject other)
	{
		if (UICamera.currentTouchID != -1) return;

		var panel = other.GetComponent<PartyMemberPanel>();
		if (panel)
		{
			// This panel is the drop target and panel is the one being dragged. A target outside
			// the party removes the dragged member.
			if (slotID < 0)
			{
				// 隊列の外へドロップした場合、即座に除外する
				SoundManager.CancelSE();
				menu.SetMember(-1, panel);
				menu.memberStatusPanel.gameObject.SetActive(false);
			}
			else
			{
				SoundManager.PlaySE(menu.slotSE);
				// Two slotted panels trade places through the menu.
				menu.SwapMember(this, panel);
			}
		}
	}
}

/*
 * Screen for choosing one yin and one yang entry, saving the pair into a SaveData slot and
 * recalling saved pairs. Start builds saved-slot buttons from SaveData, then list buttons for
 * unlocked entries only. OnmyoItemButton reads selectedYin and selectedYan and changes them
 * through SetSelectedYin and SetSelectedYan. Clicking a saved slot reselects its pair, records it
 * as lastSelectedOnmyoSlot and closes the saved list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class OnmyoSelectMenu : MonoBehaviour
{
	public OnmyoDB onmyoDB;
	public UILabel yinDesc;
	public UIGrid yinGrid;
	public UILabel yanDesc;
	public UIGrid yanGrid;
	public GameObject savedList;
	public AudioClip selectSE;
	public GameObject onmyoYinItemPrefab;
	public GameObject onmyoYanItemPrefab;

	List<OnmyoItemButton> yinButtons;
	List<OnmyoItemButton> yanButtons;

	/// <summary>
	/// A negative value means nothing is selected on that side; every reader here treats it that
	/// way.
	/// </summary>
	public int selectedYin;
	public int selectedYan;
	/// <summary>
	/// Indexed by save slot number, so it needs at least SaveData.OnmyoDamaCount elements.
	/// </summary>
	public OnmyoSelectButton[] savedItems;

	public void SaveCurrent()
	{
		if (selectedYin < 0 || selectedYan < 0)
		{
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("選択不足", "陰陽玉を保存するには、陰と陽の\n両方を選択する必要があります。");
			return;
		}

		// Checks every slot and skips empty (null) ones. If yin 2 and yan 3 already sit in any
		// slot, a dialog shows and nothing is saved.
		var anyMatch = Enumerable.Range(0, SaveData.OnmyoDamaCount).Select(i => SaveData.GetOnmyoDama(i)).Any(od =>
		{
			return od != null && od.yin == selectedYin && od.yan == selectedYan;
		});

		if (anyMatch)
		{
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("お知らせ", "既に同じ組み合わせの陰陽玉が\n保存されています。");
			return;
		}

		// 陰陽玉スロットに空きがあるか調べる
		int slot = SaveData.SearchEmptyOnmyoSlot();
		if (slot < 0)
		{
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("残念！", "これ以上陰陽玉を保存できません。");
			return;
		}

		var onmyoDama = new OnmyoDama(selectedYin, selectedYan);
		SaveData.SetOnmyoDama(slot, onmyoDama);
		// The slot's button may have been hidden by Start or DeleteOnmyoDama, so it is
		// reactivated. It gets the same callback Start gives.
		savedItems[slot].gameObject.SetActive(true);
		savedItems[slot].Setup(onmyoDama, slot, (item) =>
		{
			SelectOnmyo(item.onmyoDama.yin, item.onmyoDama.yan);
			SaveData.lastSelectedOnmyoSlot = item.index;
			savedList.SetActive(false);
		});
		SoundManager.SelectSE();
		// Slots are shown one-based, so slot 0 is announced as number 1.
		SystemMenu.Notify("陰陽玉を" + (slot + 1) + "番に保存しました");
	}

	public void OpenSavedList()
	{
		SoundManager.DecideSE();
		savedList.SetActive(true);
	}

	public void CloseSavedList()
	{
		SoundManager.CancelSE();
		savedList.SetActive(false);
	}

	public void DeleteOnmyoDama(int onmyoSlot)
	{
		SoundManager.CancelSE();
		// A null entry counts as empty for Start and for the duplicate check.
		SaveData.SetOnmyoDama(onmyoSlot, null);
		savedItems[onmyoSlot].gameObject.SetActive(false);
	}

	void SaveAndGotoPrev()
	{
		SaveData.Save();
		StageDB.GotoPreviousScene();
	}

	public void Back()
	{
		// With no recorded slot, choosing the first answer saves and leaves. The second answer
		// stays on this screen.
		if (SaveData.lastSelectedOnmyoSlot < 0)
		{
			SoundManager.NoticeSE();
			SystemMenu.ShowYesNoDialog("注意！", "陰陽玉が１つも保存されていません。\nここで保存した陰陽玉の組み合わせしか\nバトルで使うことが出来ません。",
				"かまわない", SaveAndGotoPrev,
				"それは困る", null);
			return;
		}
		SoundManager.CancelSE();
		// This path leaves without calling SaveData.Save.
		StageDB.GotoPreviousScene();
	}

	public void SetSelectedYin(int index)
	{
		selectedYin = index;
		if (index < 0)
		{
			yinDesc.text = "";
		}
		else
		{
			yinDesc.text = onmyoDB.dbYin[index].simpleText;
		}
		// Only the button whose index matches shows its marker; a negative index clears every
		// marker.
		foreach (var button in yinButtons)
		{
			if (button.index != index)
			{
				button.selected.SetActive(false);
			}
			else
			{
				button.selected.SetActive(true);
			}
		}
	}

	public void SetSelectedYan(int index)
	{
		selectedYan = index;
		if (index < 0)
		{
			yanDesc.text = "";
		}
		else
		{
			yanDesc.text = onmyoDB.dbYan[index].simpleText;
		}
		foreach (var button in yanButtons)
		{
			if (button.index != index)
			{
				button.selected.SetActive(false);
			}
			else
			{
				button.selected.SetActive(true);
			}
		}
	}

	void SelectOnmyo(int yin, int yan)
	{
		SoundManager.PlaySE(selectSE);
		// A negative side is skipped and keeps its current selection.
		if (yin >= 0)
		{
			SetSelectedYin(yin);
		}
		if (yan >= 0)
		{
			SetSelectedYan(yan);
		}
	}

	void Start()
	{
		SoundManager.StartDefaultBGM();
		FadeManager.Fade(Color.clear);
		SystemMenu.SetNotificationBaseLine(-360);

		for (int i = 0; i < SaveData.OnmyoDamaCount; i++)
		{
			var onmyoDama = SaveData.GetOnmyoDama(i);
			if (onmyoDama != null)
			{
				savedItems[i].Setup(onmyoDama, i, (item) =>
				{
					SelectOnmyo(item.onmyoDama.yin, item.onmyoDama.yan);
					SaveData.lastSelectedOnmyoSlot = item.index;
					savedList.SetActive(false);
				});
			}
			else
			{
				savedItems[i].gameObject.SetActive(false);
			}
		}

		yinButtons = new List<OnmyoItemButton>(onmyoDB.dbYin.Length);
		for (int i = 0; i < onmyoDB.dbYin.Length; i++)
		{
			// Locked entries get no button, so a button's position in the list can differ from its
			// table index. The first argument is 0 for yin and 1 for yang.
			if (!SaveData.IsOnmyoDamaUnlocked(0, i))
			{
				continue;
			}

			var item = NGUITools.AddChild(yinGrid.gameObject, onmyoYinItemPrefab).GetComponent<OnmyoItemButton>();
			item.Setup(this, i);
			yinButtons.Add(item);
		}
		// Lays out the grid once, after all children are added.
		yinGrid.Reposition();


		yanButtons = new List<OnmyoItemButton>(onmyoDB.dbYan.Length);
		for (int i = 0; i < onmyoDB.dbYan.Length; i++)
		{
			if (!SaveData.IsOnmyoDamaUnlocked(1, i))
			{
				continue;
			}

			var item = NGUITools.AddChild(yanGrid.gameObject, onmyoYanItemPrefab).GetComponent<OnmyoItemButton>();
			item.Setup(this, i);
			yanButtons.Add(item);
		}
		yanGrid.Reposition();
	}
}

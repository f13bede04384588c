/*
 * NGUI grid of party member panels that is also its own sort comparer and skill filter. The sort
 * buttons change currentSortMethod, and sortDescending or statusSortMethod, then call Reposition,
 * which runs the overridden Sort with Compare. A chosen skill hides panels whose status.skill bit
 * for it is clear, and AddChild applies that to new panels. Each panel's list stat label shows the
 * statusSortMethod stat.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PartyMemberGrid : UIGrid, IComparer<Transform>
{
	/// <summary>
	/// ChangeSortMethodStat steps from ByHP to BySPD with ++, so the stat members must stay
	/// contiguous and last.
	/// </summary>
	enum SortMethod
	{
		BySeriese,
		ByName,
		ByCost,
		ByHP,
		ByATK,
		ByINT,
		ByRNG,
		BySPD,
	}

	public UILabel sortStatLabel;
	public UIPopupList skillFilterPopup;

	bool sortDescending = false;
	SortMethod currentSortMethod = SortMethod.BySeriese;
	/// <summary>
	/// Remembers the last stat, so the stat button returns to it after cost or name sorting. It
	/// also decides which value list labels show.
	/// </summary>
	SortMethod statusSortMethod = SortMethod.ByHP;
	/// <summary>
	/// Null means no filter; otherwise it is a boxed SkillType taken from the popup item data.
	/// </summary>
	object skillFilter = null;

	void Awake()
	{
		skillFilterPopup.Clear();
		// The first item carries null data, so picking it clears the filter.
		skillFilterPopup.AddItem("指定なし", null);
		foreach (var skill in System.Enum.GetValues(typeof(SkillType)))
		{
			skillFilterPopup.AddItem(skill.ToString(), skill);
		}
	}

	public void StartSkillFilter()
	{
		SoundManager.DecideSE();
	}

	public void SelectSkillFilter()
	{
		if (skillFilterPopup.data != skillFilter)
		{
			SoundManager.SelectSE();
		}
		skillFilter = skillFilterPopup.data;

		// Everything is reactivated first, so clearing the filter shows every panel again.
		foreach (Transform t in transform)
		{
			t.gameObject.SetActive(true);
		}
		if (skillFilter != null)
		{
			// One bit per skill type: a SkillType with value 3 tests mask 8.
			int skillFlag = 1 << (int)(SkillType)skillFilter;
			foreach (Transform t in transform)
			{
				t.gameObject.SetActive((t.GetComponent<PartyMemberPanel>().status.skill & skillFlag) != 0);
			}
		}
		Reposition();
	}

	public void AddChildInit(PartyMemberPanel panel)
	{
		UpdateStatDisp(panel);
		panel.transform.SetParent(transform, false);
		NGUITools.MarkParentAsChanged(panel.gameObject);
	}

	public void AddChild(PartyMemberPanel panel)
	{
		AddChildInit(panel);

		if (skillFilter != null)
		{
			int skillFlag = 1 << (int)(SkillType)skillFilter;
			panel.gameObject.SetActive((panel.status.skill & skillFlag) != 0);
		}
		Reposition();
	}

	public void RemoveChild(PartyMemberPanel panel)
	{
		// A panel hidden by the filter leaves the grid active.
		panel.gameObject.SetActive(true);
		RemoveChild(panel.transform);
	}

	public PartyMemberPanel FindChild(CharID charID)
	{
		PartyMemberPanel r = null;
		foreach (Transform t in transform)
		{
			// Each child is briefly activated and then restored. The last matching panel is
			// returned, or null if none match.
			bool active = t.gameObject.activeSelf;
			t.gameObject.SetActive(true);
			var panel = t.GetComponent<PartyMemberPanel>();
			if (panel.status.charID.Equals(charID))
			{
				r = panel;
			}
			t.gameObject.SetActive(active);
		}
		return r;
	}

	protected override void Sort(List<Transform> list)
	{
		// The comparer orders every item, across rows; equal items keep their order.
		var sorted = list.OrderBy(t => t, this).ToArray();
		list.Clear();
		list.AddRange(sorted);
	}

	public int Compare(Transform x, Transform y)
	{
		var l = x.GetComponent<PartyMemberPanel>();
		var r = y.GetComponent<PartyMemberPanel>();
		switch (currentSortMethod)
		{
			case SortMethod.BySeriese:
				// キャラ種別とランク昇順
				return l.status.charID.type != r.status.charID.type ?
						(int)l.status.charID.type - (int)r.status.charID.type :
						l.status.charID.rank - r.status.charID.rank;

			case SortMethod.ByName:
				// Orders by the reading string charRuby, not the display name.
				return l.status.charRuby.CompareTo(r.status.charRuby);

			// Only cost follows sortDescending. Stats always sort high first: HP 300 against 200
			// gives 200 - 300 = -100, so the 300 panel comes first.
			case SortMethod.ByCost:
				return sortDescending ?
						r.status.cost - l.status.cost :
						l.status.cost - r.status.cost;

			case SortMethod.ByHP: return r.status.HP - l.status.HP;
			case SortMethod.ByATK: return r.status.ATK - l.status.ATK;
			case SortMethod.ByINT: return r.status.INT - l.status.INT;
			case SortMethod.ByRNG: return r.status.RNG - l.status.RNG;
			case SortMethod.BySPD: return r.status.SPD - l.status.SPD;

			default: return 0;
		}
	}

	/// <summary>
	/// The first press switches to ascending cost; later presses flip the direction.
	/// </summary>
	public void ChangeSortMethodCost()
	{
		SoundManager.SelectSE();
		if (currentSortMethod != SortMethod.ByCost)
		{
			currentSortMethod = SortMethod.ByCost;
			sortDescending = false;
		}
		else
		{
			sortDescending = !sortDescending;
		}
		Reposition();
	}

	/// <summary>
	/// The first press returns to the remembered stat. Later presses cycle HP, ATK, INT, RNG, SPD,
	/// then back to HP.
	/// </summary>
	public void ChangeSortMethodStat()
	{
		SoundManager.SelectSE();
		if (currentSortMethod != statusSortMethod)
		{
			currentSortMethod = statusSortMethod;
		}
		else if (currentSortMethod < SortMethod.BySPD)
		{
			++currentSortMethod;
			statusSortMethod = currentSortMethod;
		}
		else
		{
			currentSortMethod = SortMethod.ByHP;
			statusSortMethod = currentSortMethod;
		}
		switch (statusSortMethod)
		{
			case SortMethod.ByHP: sortStatLabel.text = "ＨＰ"; break;
			case SortMethod.ByATK: sortStatLabel.text = "攻撃"; break;
			case SortMethod.ByINT: sortStatLabel.text = "知力"; break;
			case SortMethod.ByRNG: sortStatLabel.text = "射程"; break;
			case SortMethod.BySPD: sortStatLabel.text = "速度"; break;
		}
		// Hidden panels get their labels updated too, so they are correct when the filter changes.
		foreach (Transform t in transform)
		{
			bool active = t.gameObject.activeSelf;
			t.gameObject.SetActive(true);
			UpdateStatDisp(t.GetComponent<PartyMemberPanel>());
			t.gameObject.SetActive(active);
		}
		Reposition();
	}
	
	void UpdateStatDisp(PartyMemberPanel panel)
	{
		switch (statusSortMethod)
		{
			case SortMethod.ByHP: panel.listStatLabel.text = panel.status.HP.ToString(); break;
			case SortMethod.ByATK: panel.listStatLabel.text = panel.status.ATK.ToString(); break;
			case SortMethod.ByINT: panel.listStatLabel.text = panel.status.INT.ToString(); break;
			case SortMethod.ByRNG: panel.listStatLabel.text = panel.status.RNG.ToString(); break;
			case SortMethod.BySPD: panel.listStatLabel.text = panel.status.SPD.ToString(); break;
		}
	}
	
	/// <summary>
	/// Toggles between series and name order; from cost or a stat it goes to series.
	/// </summary>
	public void ChangeSortMethodName()
	{
		SoundManager.SelectSE();
		if (currentSortMethod == SortMethod.BySeriese)
		{
			currentSortMethod = SortMethod.ByName;
		}
		else
		{
			currentSortMethod = SortMethod.BySeriese;
		}
		Reposition();
	}
}

/*
 * Shows a saved yin-yang pair as two name labels and reports clicks through a callback. The
 * index-taking Setup overloads look names up in battleData.onmyoDB. The single-argument Setup
 * shows a masked form with no hover sound: both names hidden for null, the object hidden for
 * negative indices, otherwise only the yang name.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(UIButton))]
public class OnmyoSelectButton : MonoBehaviour
{
	public BattleData battleData;
	public UILabel yinLabel;
	public UILabel yanLabel;
	public AudioClip hoverSE;
	public UIButton button;

	public int index
	{
		get; private set;
	}

	public OnmyoDama onmyoDama
	{
		get; private set;
	}

	public void Setup(OnmyoDama onmyoDama, int index)
	{
		Setup(onmyoDama, index, null);
	}

	public void Setup(OnmyoDama onmyoDama, int index, Action<OnmyoSelectButton> onClick)
	{
		yinLabel.text = battleData.onmyoDB.dbYin[onmyoDama.yin].name;
		yanLabel.text = battleData.onmyoDB.dbYan[onmyoDama.yan].name;
		this.onmyoDama = onmyoDama;
		this.index = index;
		// A null callback leaves any earlier handler in place; a non-null one replaces it.
		if (onClick != null)
		{
			this.onClick = onClick;
		}
	}

	public void Setup(OnmyoDama onmyoDama)
	{
		hoverSE = null;
		if (onmyoDama == null)
		{
			yinLabel.text = "？？？";
			yanLabel.text = "？？？";
		}
		else if (onmyoDama.yin < 0 || onmyoDama.yan < 0)
		{
			gameObject.SetActive(false);
		}
		else
		{
			yinLabel.text = "？？？";
			yanLabel.text = battleData.onmyoDB.dbYan[onmyoDama.yan].name;
		}
	}

	event Action<OnmyoSelectButton> onClick;

	public void Select()
	{
		// Does nothing after Disable or when no handler was given.
		if (onClick != null) onClick(this);
	}

	public void Disable()
	{
		onClick = null;
		button.isEnabled = false;
	}

	void OnHover(bool over)
	{
		if (over && hoverSE)
		{
			SoundManager.PlaySE(hoverSE);
		}
	}
}

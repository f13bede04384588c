/*
 * One entry in OnmyoSelectMenu's yin or yang list; the yin flag picks which. Setup must run first,
 * because clicks and hovers read the menu it stores. A click selects this entry in the menu.
 * Hovering previews this entry's text in the menu's shared description label. Leaving the entry
 * restores the selected entry's text, or clears the label when nothing is selected.
 */
using UnityEngine;

public class OnmyoItemButton : MonoBehaviour
{
	public UISprite baseSprite;
	public GameObject selected;
	public UILabel label;
	public AudioClip hoverSE;
	/// <summary>
	/// True uses dbYin and the menu's yin selection; false uses dbYan and the yan selection.
	/// </summary>
	public bool yin;

	public int index
	{
		get; private set;
	}

	OnmyoSelectMenu menu;
	
	public void Setup(OnmyoSelectMenu menu, int index)
	{
		this.menu = menu;
		this.index = index;
		selected.SetActive(false);
		if (yin)
		{
			label.text = menu.onmyoDB.dbYin[index].name;
		}
		else
		{
			label.text = menu.onmyoDB.dbYan[index].name;
		}
	}

	void OnClick()
	{
		if (yin)
		{
			// Clicking the entry that is already selected does nothing and plays no sound.
			if (menu.selectedYin != index)
			{
				SoundManager.PlaySE(menu.selectSE);
				menu.SetSelectedYin(index);
			}
		}
		else 
		{
			if (menu.selectedYan != index)
			{
				SoundManager.PlaySE(menu.selectSE);
				menu.SetSelectedYan(index);
			}
		}
	}

	void OnHover(bool over)
	{
		if (over)
		{
			if (yin)
			{
				baseSprite.spriteName = "menu onmyo yin item h";
				// The selected entry's text is already shown, so hovering it only swaps the
				// sprite.
				if (menu.selectedYin != index)
				{
					SoundManager.PlaySE(hoverSE);
					menu.yinDesc.text = menu.onmyoDB.dbYin[index].simpleText;
				}
			}
			else
			{
				baseSprite.spriteName = "menu onmyo yan item h";
				if (menu.selectedYan != index)
				{
					SoundManager.PlaySE(hoverSE);
					menu.yanDesc.text = menu.onmyoDB.dbYan[index].simpleText;
				}
			}
		}
		else
		{
			if (yin)
			{
				baseSprite.spriteName = "menu onmyo yin item n";
				// A negative selection means none, so the label is cleared instead of indexing the
				// table with it.
				if (menu.selectedYin < 0)
				{
					menu.yinDesc.text = "";
				}
				else if (menu.selectedYin != index)
				{
					menu.yinDesc.text = menu.onmyoDB.dbYin[menu.selectedYin].simpleText;
				}
			}
			else if (!yin)
			{
				baseSprite.spriteName = "menu onmyo yan item n";
				if (menu.selectedYan < 0)
				{
					menu.yanDesc.text = "";
				}
				else if (menu.selectedYan != index)
				{
					menu.yanDesc.text = menu.onmyoDB.dbYan[menu.selectedYan].simpleText;
				}
			}
		}
	}
}

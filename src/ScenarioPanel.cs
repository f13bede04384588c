/*
 * Drives one scenario tile on the scenario menu. On Awake it hides its chapter panels, reads the
 * save to lock or unlock itself and counts its unlocked chapters. It then grows slightly on hover
 * and reports its scenarioID to the menu on click.
 */
using UnityEngine;

public class ScenarioPanel : MonoBehaviour
{
	public ScenarioMenu menu;
	public int scenarioID;
	public int lastSelectedChapterID = 0;
	public UISprite locked;
	
	public UISprite sprite
	{
		get;
		private set;
	}
	
	public TweenColor tween
	{
		get;
		private set;
	}
	
	public bool isEnable
	{
		get
		{
			return isEnable_;
		}
		set
		{
			isEnable_ = value;
			
			if (isEnable_)
			{
				locked.gameObject.SetActive(false);
			}
			else if (scenarioID > 2)
			{
				sprite.spriteName = "panel_sXX";	
			}
		}
	}
	
	public int numAvairable
	{
		get;
		private set;
	}
	
	public ScenarioChapterPanel[] chapters;
	
	void Awake()
	{
		sprite = GetComponent<UISprite>();
		tween = GetComponent<TweenColor>();
		foreach (ScenarioChapterPanel panel in chapters)
		{
			panel.gameObject.SetActive(false);
		}
		
		// sprite must be assigned above first, because the isEnable setter may write to it.
		// numAvairable is only filled for an unlocked scenario, so it stays 0 when locked.
		if (SaveData.IsScenarioUnlocked(scenarioID))
		{
			isEnable = true;
			numAvairable = menu.eventDB.GetUnlockedChapterCount(scenarioID);
		}
		else
		{
			isEnable = false;
		}
	}
	
	private void OnHover(bool isOver)
	{
		transform.localScale = isOver ? new Vector3(1.03f, 1.05f, 1.0f) : Vector3.one;
	}
	
	private void OnClick()
    {
		transform.localScale = Vector3.one;
		menu.SelectScenario(scenarioID);
    }
	
	private bool isEnable_ = true;
}

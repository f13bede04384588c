/*
 * Slides a notification in from the left. Setup places it off-screen, Start tweens it to x = -512,
 * and MoveUp restarts the tween to lift it 30 units.
 */
using UnityEngine;

public class SystemNotification : MonoBehaviour
{
	public UISprite line;
	public UILabel label;
	
	public void Setup(float y, string content, Color lineColor)
	{
		line.color = lineColor;
		Setup(y, content);
	}
	
	public void Setup(float y, string content)
	{
		label.text = content;
		// A label 100 wide starts at x = -622, which is its own width plus a 10-unit gap left of
		// the resting position.
		transform.localPosition = new Vector3(-512.0f - (label.width + 10), y, 0);
	}
	
	void Start()
	{
		iTween.MoveTo(gameObject, iTween.Hash("x", -512.0f, "islocal", true,
					"easetype", iTween.EaseType.easeOutBack, "time", 0.5f));
	}
	
	public void Close()
	{
		Destroy(gameObject);
	}
	
	public void MoveUp()
	{
		iTween.Stop(gameObject);
		iTween.MoveTo(gameObject, iTween.Hash("x", -512.0f, "y", transform.localPosition.y + 30.0f, "islocal", true,
					"easetype", iTween.EaseType.easeOutBack, "time", 0.3f));
	}
}

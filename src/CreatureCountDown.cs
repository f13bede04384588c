/*
 * Floats a remaining-seconds label above a creature, hides it while battle time is paused, and
 * destroys itself once the creature is gone or dead.
 */
using UnityEngine;

public class CreatureCountDown : MonoBehaviour
{
	private CreatureBehaviour target;
	private BattleCamera batcam;
	private UILabel label;
	private Color defaultColor;
	
	public void Initialize(CreatureBehaviour target)
	{
		this.target = target;
		this.batcam = BattleManager.instance.battleCamera;
		this.label = GetComponent<UILabel>();
		this.defaultColor = label.color;
		this.label.enabled = false;
	}
	
	void LateUpdate()
	{
		if (!target || !target.isAlive) {
			Destroy(gameObject);
			return;
		}
		
		label.enabled = (!BattleTime.isPaused);
		if (label.enabled) {
			Vector3 pos = batcam.mainCamera.WorldToViewportPoint(target.position + Vector3.up * 2.6f);
			// Viewport 0..1 is recentred and scaled to a 1024x768 UI space, so viewport (0.75,
			// 0.5) maps to (256, 0).
			pos.x = Mathf.Floor((pos.x - 0.5f) * 1024.0f);
			pos.y = Mathf.Floor((pos.y - 0.5f) * 768.0f);
			pos.z = 0.0f;
			transform.localPosition = pos;
			
			int timeRemain = target.timeRemain;
			label.text = "" + timeRemain;
			
			if (timeRemain <= 3) {
				// At 3 seconds or fewer the label flips between red and white every 0.1 seconds.
				int blink = Mathf.FloorToInt(Time.time * 10.0f) % 2;
				label.color = new Color(1.0f, blink, blink, 1.0f);
			}
			else {
				label.color = defaultColor;
			}
		}
	}
}

/*
 * A panel dropped here with touch ID -1 is passed to menu.SetMember with its own slotID. Panels
 * outside the party (negative slot) are ignored.
 */
using UnityEngine;

public class PartyMemberDetail : MonoBehaviour
{
	public PartyMenu menu;

	void OnDrop(GameObject other)
	{
		if (UICamera.currentTouchID != -1) return;

		var panel = other.GetComponent<PartyMemberPanel>();
		if (panel)
		{
			if (panel.slotID >= 0)
			{
				menu.SetMember(panel.slotID, panel);
			}
		}
	}
}

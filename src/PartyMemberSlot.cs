/*
 * Drop target for party slots. A left-button drop of a member panel calls SetMember with this
 * slotID. A negative slotID marks the outside area, which removes the member and hides the status
 * panel.
 */
using UnityEngine;

public class PartyMemberSlot : MonoBehaviour
{
	public PartyMenu menu;
	public int slotID = -1;

	void OnDrop(GameObject other)
	{
		if (UICamera.currentTouchID != -1) return;

		var panel = other.GetComponent<PartyMemberPanel>();
		if (panel)
		{
			if (slotID < 0)
			{
				// 隊列の外へドロップした場合、詳細をオフ
				SoundManager.CancelSE();
				menu.memberStatusPanel.gameObject.SetActive(false);
			}
			else
			{
				SoundManager.PlaySE(menu.slotSE);
			}
			menu.SetMember(slotID, panel);
		}
	}
}

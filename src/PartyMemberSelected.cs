/*
 * Keeps the status from Setup so a left-button double-click opens PartyMenu's detail view for it.
 */
using UnityEngine;

public class PartyMemberSelected : MonoBehaviour
{
	public PartyMenu menu;
	CharStatus status;

	public void Setup(CharStatus status)
	{
		this.status = status;
	}

	void OnDoubleClick()
	{
		if (UICamera.currentTouchID == -1)
		{
			menu.ShowDetail(status);
		}
	}
}

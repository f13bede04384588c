/*
 * Shows tooltipText, which is set at runtime, through UITooltip when hover begins; hide events do
 * nothing here.
 */
using UnityEngine;

public class PartyMemberSkillTooltip : MonoBehaviour
{
	[System.NonSerialized]
	[HideInInspector]
	public string tooltipText;

	void OnTooltip(bool show)
	{
		if (show)
		{
			UITooltip.Show(tooltipText);
		}
	}
}

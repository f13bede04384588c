/*
 * Sets the parent outpost as the controller's target on mouse hover once battle time is unpaused,
 * and removes itself when the outpost dies.
 */
using UnityEngine;

using System.Collections;

using Network = JALDADOR.NetworkUtility;

[RequireComponent(typeof(MeshCollider))]
public class OutpostSelector : MonoBehaviour
{
	OutpostBehaviour outpost;
	
	IEnumerator Start()
	{
		while (BattleTime.isPaused)
			yield return null;
		
		outpost = GetComponentInParent<OutpostBehaviour>();
		
		while (outpost.isAlive)
			yield return null;
		
		Destroy(this);
	}
	
	void OnMouseOver()
	{
		// The outpost stays null until Start has waited out the pause.
		if (outpost && outpost.IsSelectable())
			ControllerBase.targetActor = outpost;
	}
}

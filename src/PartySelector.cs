/*
 * Makes a party clickable. After the battle unpauses, Start finds the parent party and each frame
 * enables the collider only while the party is selectable. OnMouseOver then publishes the party as
 * ControllerBase.targetActor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[SelectionBase]
[RequireComponent(typeof(CapsuleCollider))]
public class PartySelector : MonoBehaviour
{
	PartyBehaviour party;

	IEnumerator Start()
	{
		while (BattleTime.isPaused) yield return null;
		party = GetComponentInParent<PartyBehaviour>();
		while (true) {
			GetComponent<Collider>().enabled = party.IsSelectable();
			yield return null;
		}
	}

	void OnMouseOver()
	{
		// party stays null until Start's wait ends, so hovering before then does nothing.
		if (party && party.IsSelectable()) {
			ControllerBase.targetActor = party;
		}
	}
}

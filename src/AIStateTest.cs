/*
 * Gives manual test control of one party. Keys 4, 5 and 6 select the party with partyID 0, 1 or 2
 * and make it lead, and each of these keys deselects every other party. A selected party toggles
 * auto attack with 7 and moves to the cursor while Left Control and Move are held. Backspace fires
 * its leader's spell card toward the left, and Backslash sends it into its nearest own outpost.
 */
using UnityEngine;

public class AIStateTest : AIState
{
	ControllerBase controller;
	bool selected;

	bool dontattack = true;

	void Start()
	{
		controller = FindObjectOfType<ControllerBase>();

		party.autoAttack.isActive = !dontattack;

		// Reapplies the dontattack setting each time the party leaves its base.
		party.onExitBase += () => {
			party.autoAttack.isActive = !dontattack;
		};
	}

	void Update()
	{
		// A controllable living party in its base keeps walking to 2 units in front of its
		// outpost.
		if (party.isInBase && party.isControllable && !party.isDead && !party.isExiting){
			var outpost = BattleManager.instance.outposts[party.teamID, party.partyID];
			// A dead outpost of this party's own slot is swapped for the home base.
			if (party.partyID != 1 && outpost.isDead){
				outpost = BattleManager.instance.outposts[party.teamID, OutpostBehaviour.HomebaseID];
			}
			party.MoveTo(outpost.position + outpost.forward * 2f);
		}

		if (Input.GetKeyDown(KeyCode.Alpha4)){
			selected = party.partyID == 0;
			if (selected){
				party.ChangeLeader();
			}
		}

		if (Input.GetKeyDown(KeyCode.Alpha5)){
			selected = party.partyID == 1;
			if (selected){
				party.ChangeLeader();
			}
		}

		if (Input.GetKeyDown(KeyCode.Alpha6)){
			selected = party.partyID == 2;
			if (selected){
				party.ChangeLeader();
			}
		}

		if (!selected){ return; }

		if (Input.GetKeyDown(KeyCode.Alpha7)){
			dontattack = !dontattack;
			party.autoAttack.isActive = !dontattack;
		}

		if (Input.GetKey(KeyCode.LeftControl) && Input.GetButton("Move")){
			party.MoveTo(controller.cursorPosition);
		}

		if (Input.GetKeyDown(KeyCode.Backspace)){
			var speca = party.leaderChar.speca;
			if (speca){
				var direction = speca.GetCurrentDir(
					aiman.teamID, Quaternion.LookRotation(Vector3.left), Vector3.left, 0f
				);
				var distance = speca.GetCurrentRange(0f);
				var targets = speca.FilterSpecaTargets(party, batman.allActors, direction, distance);
				batman.FireSpellCard(party, party.currentLeaderIndex,  targets, direction * Vector3.forward, distance);
			}
		}

		if (Input.GetKeyDown(KeyCode.Backslash)){
			party.BeginEnterBase(batman.outposts[aiman.teamID, party.FindNearestOutpostID(party.position, aiman.teamID)]);
		}
	}
}

/*
 * Plays a battle cutin for an actor leaving the field. For a party, it shows both members'
 * paperdolls and nameplates sliding in from that team's side, then a retreat or eliminate panel.
 * For any other actor, it hides those and shows the outpost panel, then lowers that team's special
 * power max after a delay. ActionCoroutine drives the camera and panel and runs RetreatCoroutine
 * or CrashOrbCoroutine alongside. When online, both wait for other players before their last step,
 * then the object deactivates itself.
 */
using UnityEngine;
using System.Collections;

public class RetreatCutin : MonoBehaviour {
	
	public UITexture[] member;
	public UITexture[] nameplate;

	public UISprite outpost;
	public UISprite retreat;
	public UISprite eliminate;
	
	/// <summary>
	/// Awake fills these, but each party cutin overwrites x from pivot, so only y and z stay from
	/// the scene.
	/// </summary>
	private Vector3[] charPos, namePos;  // original postion
	/// <summary>
	/// pivot[i] is member i's x for teamID 0; positionSign mirrors it for teamID 1.
	/// </summary>
	private float[] pivot = new float[]{-60f, -340f};


	private void Awake()
	{
		charPos = new Vector3[]{member[0].transform.localPosition, member[1].transform.localPosition};
		namePos = new Vector3[]{nameplate[0].transform.localPosition, nameplate[1].transform.localPosition};
	}


	public IEnumerator ActionCoroutine(BattleActor actor)
	{
		PartyBehaviour party = actor as PartyBehaviour;
		UISprite panel;

		// Party action
		if (party)
		{
			// teamID 0 gives 1 and teamID 1 gives -1, so member 0 sits at x -60 or +60.
			float positionSign = (1 - 2 * party.teamID);

			for (int i = 0; i < 2; ++i)
			{
				charPos[i].x = namePos[i].x = pivot[i] * positionSign;
				BattleChar bc = party.GetCharByIndex(i);
				member[i].gameObject.SetActive(true);
				member[i].transform.localPosition = charPos[i];
				
				if (bc.paperdoll)
				{
					member[i].mainTexture = bc.paperdoll;
					member[i].SetDimensions(bc.paperdoll.width, bc.paperdoll.height);
				}

				nameplate[i].gameObject.SetActive(true);
				nameplate[i].transform.localPosition = namePos[i];
				nameplate[i].mainTexture = bc.namePlate;
			}
			
			if (BattleManager.instance.battleData.IsOwnerTeam(party.teamID))
			{
				panel = retreat;
			}
			else
			{
				panel = eliminate;
			}
			// Team 0 puts the panel at x -200, team 1 at +200.
			panel.transform.localPosition = Vector3.right * -200f * positionSign;

			StartCoroutine(RetreatCoroutine(party, (int)positionSign));
		}
		// Crash orb action
		else
		{
			for (int i = 0; i < 2; ++i)
			{
				member[i].gameObject.SetActive(false);
				nameplate[i].gameObject.SetActive(false);
			}
			
			panel = outpost;
			StartCoroutine(CrashOrbCoroutine(actor.teamID));
		}
		
		// All three panels start hidden; FadeInPanel reactivates only the chosen one.
		retreat.gameObject.SetActive(false);
		eliminate.gameObject.SetActive(false);
		outpost.gameObject.SetActive(false);

		BattleCamera cam = BattleManager.instance.battleCamera;
		// Paired with RestoreState at the end, so the cutin leaves the camera as it found it.
		cam.BackupState();
		cam.Birdview(false);
		cam.SetDistance(20f);
		cam.SetPos(actor.position);
		cam.vignetting.intensity = 0.5f;

		yield return new WaitForSeconds(0.4f);
		
		actor.BeginDepop();

		FadeInPanel(panel);

		yield return new WaitForSeconds(1.6f);

		// Runs once; when online, it holds the sequence until NetworkManager is no longer busy.
		do
		{
			if (NetworkManager.isOnline)
			{
				NetworkManager.WaitForOtherPlayers(10f);
				while (NetworkManager.isBusy)
					yield return null;
			}
		}
		while (false);
				
		FadeOutPanel(panel);
		yield return new WaitForSeconds(0.6f);
		
		cam.RestoreState();
		
		gameObject.SetActive(false);
	}
	
	
	private IEnumerator CrashOrbCoroutine(int teamID)
	{
		yield return new WaitForSeconds(1.5f);
		BattleManager.instance.ChangeSpecaPowerMax(teamID, -1);
	}
	
	
	private IEnumerator RetreatCoroutine(PartyBehaviour party, int positionSign)
	{
		// MoveFrom starts offscreen and ends at the placed x: for team 0, member 0 goes from -860
		// to -60.
		iTween.MoveFrom(member[0].gameObject, iTween.Hash("islocal", true, "x", charPos[0].x - 800 * positionSign, "easetype", iTween.EaseType.easeOutExpo, "time", 0.6f));
		iTween.MoveFrom(member[1].gameObject, iTween.Hash("islocal", true, "x", charPos[1].x - 600 * positionSign, "easetype", iTween.EaseType.easeOutExpo, "time", 0.6f));
		// Nameplates stay invisible while members slide in and appear 0.4s later.
		nameplate[0].alpha = 0;
		nameplate[1].alpha = 0;

		yield return new WaitForSeconds(0.4f);

		// Calls MemberMaterialColorChange by name each update with values from 1 to 0, darkening
		// both paperdolls to black.
		iTween.ValueTo(gameObject, iTween.Hash("from", 1, "to", 0, "easetype", iTween.EaseType.easeOutQuart, "time", 0.6f, "onupdate", "MemberMaterialColorChange"));
		nameplate[0].alpha = 1;
		nameplate[1].alpha = 1;

		yield return new WaitForSeconds(1.2f);

		do
		{
			if (NetworkManager.isOnline)
			{
				NetworkManager.WaitForOtherPlayers(10f);
				while (NetworkManager.isBusy)
					yield return null;
			}
		}
		while (false);
				

		// Both members leave toward x -900 on team 0, the side they entered from.
		iTween.MoveTo(member[0].gameObject, iTween.Hash("islocal", true, "x", -900 * positionSign, "easetype", iTween.EaseType.easeInBack, "time", 0.6f));
		iTween.MoveTo(member[1].gameObject, iTween.Hash("islocal", true, "x", -900 * positionSign, "easetype", iTween.EaseType.easeInBack, "time", 0.6f));
		TweenAlpha.Begin(nameplate[0].gameObject, 0.6f, 0f);
		TweenAlpha.Begin(nameplate[1].gameObject, 0.6f, 0f);
	}


	private void MemberMaterialColorChange(float value)
	{
		Color color = new Color(value, value, value);
		// Skipped while a member has no draw call or dynamic material yet.
		if (member[0].drawCall != null && member[0].drawCall.dynamicMaterial)
		{
			member[0].drawCall.dynamicMaterial.color = color;
		}
		if (member[1].drawCall != null && member[1].drawCall.dynamicMaterial)
		{
			member[1].drawCall.dynamicMaterial.color = color;
		}
	}


	private void FadeInPanel(UISprite panel)
	{
		panel.gameObject.SetActive(true);
		panel.alpha = 0;
		// Together with the scale below, the panel fades in while dropping from four times its
		// size with a bounce.
		TweenAlpha.Begin(panel.gameObject, 0.4f, 1, 0f);
		
		panel.transform.localScale = Vector3.one * 4f;
		iTween.ScaleTo(panel.gameObject, iTween.Hash("scale", Vector3.one, "easetype", iTween.EaseType.easeOutBounce, "time", 0.6f));
	}
	private void FadeOutPanel(UISprite panel)
	{
		// Reverses the fade-in within 0.3s, inside the 0.6s ActionCoroutine waits afterwards.
		TweenAlpha.Begin(panel.gameObject, 0.3f, 0f);

		iTween.ScaleTo(panel.gameObject, iTween.Hash("scale", Vector3.one * 4f, "easetype", iTween.EaseType.easeInQuart, "time", 0.3f));
	}
}

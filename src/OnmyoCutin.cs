/*
 * Shows a full-screen cut-in for a team's special action and then runs that action. It clears
 * damage labels, tints clouds and overlay in the team colour, flashes, hides renderers, HP bars
 * and the overlay camera, and moves the camera to birdview. About 5 s later it restores them,
 * dismisses the team's OnmyoBuff components, steps the given action, waits online for other
 * players, and restores the camera.
 */
using UnityEngine;
using System.Collections;

public class OnmyoCutin : MonoBehaviour
{
	public AudioClip seOnmyoCutin;
	public GameObject cutin;
	public GameObject panel;
	public UILabel panelName;
	public UILabel panelDesc;
	public UITexture overlay;
	public UITexture flash;
	public ParticleSystem cloudTop;
	public ParticleSystem cloudBtm;
	public MeshRenderer baseRenderer;
	public MeshRenderer shadowRenderer;
	public Camera overlayCamera;

	/// <summary>
	/// action may be null, in which case a 1 s pause stands in for it. Without a BattleManager,
	/// camera and hpList stay null and every cleanup step that uses them is skipped.
	/// </summary>
	public IEnumerator ActionCoroutine(int teamID, IEnumerator action)
	{
		//remove damage labels
		DamageDisplay[] dispL = FindObjectsOfType<DamageDisplay>();
		for (int i = 0; i < dispL.Length; ++i) {
			DamageDisplay disp = dispL[i];
			Destroy(disp.gameObject);
		}

		//sepia effect
		SoundManager.FadeBGM(0.5f, 0.5f);
		SoundManager.PlaySE(this.seOnmyoCutin);
		Color teamColor = BattleManager.GetTeamColor(teamID, 0.5f);
		ParticleSystem.MainModule cloudTopMain = this.cloudTop.main;
		cloudTopMain.startColor = teamColor;
		ParticleSystem.MainModule cloudBtmMain = this.cloudBtm.main;
		cloudBtmMain.startColor = teamColor;
		this.overlay.color = teamColor * 0.25f;
		this.flash.color = Color.white;
		// The flash starts white and fades to black over 0.2 s.
		TweenColor.Begin(this.flash.gameObject, 0.2f, Color.black);
		this.baseRenderer.enabled = false;
		this.shadowRenderer.enabled = false;
		this.overlayCamera.enabled = false;

		//camera
		BattleManager battle = BattleManager.instance;
		BattleCamera camera = null;
		PartyHP[] hpList = null;
		if (battle) {
			OnmyoData data = battle.battleData.GetOnmyoData(teamID);
			if (data != null) {
				this.panelName.text = data.name;
				this.panelDesc.text = data.descriptionText;
			}

			camera = battle.battleCamera;
			camera.BackupState();
			camera.Birdview(true);
			camera.vignetting.intensity = 0.5f;

			hpList = FindObjectsOfType<PartyHP>();
			foreach (PartyHP hp in hpList) {
				hp.gameObject.SetActive(false);
			}
		}

		//cutin
		this.cutin.SetActive(true);
		yield return new WaitForSeconds(0.5f);
		this.panel.SetActive(true);
		// Timeline: cut-in at 0 s, panel at 0.5 s, fade back to white from 4.0 s, cleanup at 5.0
		// s.
		yield return new WaitForSeconds(3.5f);
		SoundManager.FadeBGM(1.0f, 1.0f);
		TweenColor.Begin(this.flash.gameObject, 1.0f, Color.white);
		yield return new WaitForSeconds(1.0f);

		//cutin cleanup
		if (camera) {
			camera.vignetting.intensity = 0.3f;
		}
		this.baseRenderer.enabled = true;
		this.shadowRenderer.enabled = true;
		this.cutin.SetActive(false);
		if (hpList != null) {
			foreach (PartyHP hp in hpList) {
				hp.gameObject.SetActive(true);
			}
		}
		// The overlay and flash fade to black over 1 s, and the panel closes at 0.75 s.
		TweenColor.Begin(this.overlay.gameObject, 1.0f, Color.black);
		TweenColor.Begin(this.flash.gameObject, 1.0f, Color.black);
		yield return new WaitForSeconds(0.75f);
		if (battle) {
			if (battle.battleData.IsOwnerTeam(teamID)) {
				// Only the owner team's HUD holds the orb that is removed.
				battle.hud.DeleteOnmyoDama();
			}
			foreach (OnmyoBuff ob in battle.teamRoot[teamID].GetComponentsInChildren<OnmyoBuff>()) {
				ob.Dismiss();
			}
		}
		this.panel.SetActive(false);
		this.overlayCamera.enabled = true;

		//main action
		if (action != null) {
			while (action.MoveNext()) {
				yield return action.Current;
			}
		}
		else {
			yield return new WaitForSeconds(1.0f);
		}

		//wait everything
		if (NetworkManager.isOnline) {
			// Polls isBusy every frame after asking to wait for the other players, with 10 passed
			// as the limit.
			NetworkManager.WaitForOtherPlayers(10f);
			while (true) {
				if (!NetworkManager.isBusy) break;
				yield return null;
			}
		}

		//end
		if (camera) {
			// Returns the camera to the state saved by BackupState before the cut-in.
			camera.RestoreState();
		}
		gameObject.SetActive(false);
	}
}

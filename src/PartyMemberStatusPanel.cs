/*
 * Fills one stat panel from a BattleActor.Status: the six labels show its values, or blanks with
 * COST "0" when status is null, and each skill type whose base level is at least 1 gets one icon,
 * packed from index 0 in enum order.
 */
using UnityEngine;

public class PartyMemberStatusPanel : MonoBehaviour {
	public SkillDB skillDB;
	public UILabel HP;
	public UILabel ATK;
	public UILabel INT;
	public UILabel RNG;
	public UILabel SPD;
	public UILabel COST;
	public UITexture[] skillIcon;
	
	/// <summary>
	/// With bigSkillIcon every shown skill uses largeIcon; otherwise level 1 uses smallIcon1 and
	/// level 2 or more uses smallIcon2.
	/// </summary>
	public void Setup(BattleActor.Status status, bool bigSkillIcon) {
		// All icons are hidden first, so after a call showing three skills, a later call showing
		// one leaves slots 1 and 2 hidden.
		foreach (UITexture icon in skillIcon) {
			icon.gameObject.SetActive(false);
		}
		
		if (status == null) {
			HP.text = "";
			ATK.text = "";
			INT.text = "";
			RNG.text = "";
			SPD.text = "";
			COST.text = "0";
		} else {
			HP.text = status.MaxHP.ToString();
			ATK.text = status.ATK.ToString();
			INT.text = status.INT.ToString();
			RNG.text = status.RNG.ToString();
			SPD.text = status.SPD.ToString();
			COST.text = status.COST.ToString();
			int iconIndex = 0;
			foreach (SkillType skillType in System.Enum.GetValues(typeof(SkillType))) {
				int level = status.GetBaseSkillLevel(skillType);
				if (level < 1) continue;
				
				// iconIndex counts only shown skills, so skillIcon needs one entry per skill that
				// passes the level check.
				var icon = skillIcon[iconIndex];
				if (bigSkillIcon) {
					icon.mainTexture = skillDB[skillType].largeIcon;
				} else if (level == 1) {
					icon.mainTexture = skillDB[skillType].smallIcon1;
				} else {
					icon.mainTexture = skillDB[skillType].smallIcon2;
				}
				icon.gameObject.SetActive(true);
				var tip = icon.GetComponent<PartyMemberSkillTooltip>();
				if (tip) {
					tip.tooltipText = "■[b]" + skillType + "[/b]\n" + skillDB[skillType].description;
				}
				iconIndex++;
			}
		}
	}
}

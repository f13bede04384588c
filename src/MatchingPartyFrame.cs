/*
 * Fills a two-character party summary from a leader and a fellow status, and hides itself if
 * either is null. It shows both faces and width-fitted names. ATK and INT come from a
 * BattleActor.Status built from the pair. A small icon is placed for each skill type whose
 * combined base level is at least one.
 */
using UnityEngine;

public class MatchingPartyFrame : MonoBehaviour
{
	public SkillDB skillDB;
	public UITexture[] facePanel;
	public UILabel[] charName;
	public UILabel atkLabel;
	public UILabel intLabel;
	public UITexture[] skillIcon;
	public UITweener tweener;

	const float defaultNameWidth = 156;

	public void Setup(CharStatus leaderStatus, CharStatus fellowStatus)
	{
		if (leaderStatus == null || fellowStatus == null)
		{
			gameObject.SetActive(false);
			return;
		}

		facePanel[0].mainTexture = leaderStatus.faceIcon;
		facePanel[1].mainTexture = fellowStatus.faceIcon;

		charName[0].text = leaderStatus.charName;
		charName[1].text = fellowStatus.charName;
		JALDADOR.Utils.AdjustLabelWidth(charName[0], defaultNameWidth);
		JALDADOR.Utils.AdjustLabelWidth(charName[1], defaultNameWidth);

		var status = new BattleActor.Status(leaderStatus, fellowStatus);
		atkLabel.text = status.ATK.ToString();
		intLabel.text = status.INT.ToString();

		// Icons are packed from slot 0 with no gaps, and skills below level 1 take no slot. If
		// only the second and fourth skill types qualify, they land in skillIcon[0] and
		// skillIcon[1].
		int iconIndex = 0;
		foreach (SkillType skill in System.Enum.GetValues(typeof(SkillType)))
		{
			int level = status.GetBaseSkillLevel(skill);
			if (level < 1) continue;
			var icon = skillIcon[iconIndex];
			// Level 1 uses smallIcon1, and any higher level uses smallIcon2.
			icon.mainTexture = level == 1 ? skillDB[skill].smallIcon1 : skillDB[skill].smallIcon2;
			icon.gameObject.SetActive(true);
			++iconIndex;
		}
	}
}

using UnityEngine;

/// <summary>
/// 特技ひとつの説明とアイコン (SkillDB の要素).
/// </summary>
[System.Serializable]
public class Skill
{
	public string description;
	public Texture largeIcon;
	public Texture smallIcon1; // レベル1
	public Texture smallIcon2; // レベル2以上
}

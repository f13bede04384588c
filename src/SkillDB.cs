/*
 * Asset holding Skill entries indexed by SkillType's integer value.
 */
using UnityEngine;

public class SkillDB : ScriptableObject
{
	public Skill[] db;
	public Skill this[SkillType type]
	{
		get
		{
			return this.db[(int)type];
		}
	}
}

using System;
using System.Diagnostics;

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class SkillTypeAttribute : Attribute
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private SkillType skillType;

	public SkillTypeAttribute(SkillType type)
	{
		this.type = type;
	}

	/// <summary>
	/// The setter is private, so the tag cannot change after construction.
	/// </summary>
	public SkillType type { get { return skillType; } private set { skillType = value; } }
}

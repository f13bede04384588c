/*
 * Tags a class with a SkillType value that is read through type; subclasses do not inherit the
 * tag.
 */
using System;

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class SkillTypeAttribute : Attribute
{
	public SkillTypeAttribute(SkillType type)
	{
		this.type = type;
	}

	public SkillType type { get; private set; }
}

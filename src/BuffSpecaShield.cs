using UnityEngine;
using JALDADOR;

/// <summary>
/// Spell card shield buff
/// </summary>
public class BuffSpecaShield : BuffBase
{
	/// <summary>
	/// The shield's effect does nothing on its own here; other code only checks whether the buff is
	/// present.
	/// </summary>
	protected override void OnInitialize()
	{
	}

	protected override void OnDestroy()
	{
	}
}

/// <summary>
/// Sets the victim's dontMove flag and clears it only after the last DebuffDontMove ends.
/// </summary>
public abstract class DebuffDontMove : DebuffBase
{
	protected override void OnInitialize()
	{
		victim.dontMove = true;
	}

	protected override void OnDestroy()
	{
		if(!IsExistOther<DebuffDontMove>())
			victim.dontMove = false;
	}
}

/// <summary>
/// Bars the victim's party from entering base. The flag is cleared only when no other
/// DebuffDontEnterBase remains.
/// </summary>
public class DebuffDontEnterBase : DebuffBase
{
	protected override void OnInitialize()
	{
		victimParty.dontEnterBase = true;
	}

	protected override void OnDestroy()
	{
		if(!IsExistOther<DebuffDontEnterBase>())
			victimParty.dontEnterBase = false;
	}
}

using System.Collections;

/// <summary>
/// Retreats into the nearest own base and stays until HP is mostly back.
/// </summary>
public class AITacticsHeal : AITactics
{
	IEnumerator Start()
	{
		var heal = Order<AIStateHealInBase>();
		heal.goal = party.maxHP * 4 / 5;
		aiman.OrderSpellCard(SpecaBehaviour.EffectType.Heal, party);
		while (heal)
			yield return null;
		Destroy(this);
	}
}

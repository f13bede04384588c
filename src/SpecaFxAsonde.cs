using UnityEngine;

/// <summary>
/// Chains a caster carrying BuffAsondeUp to a victim carrying DebuffAsondeTaunt.
/// </summary>
public sealed class SpecaFxAsonde : SpecaFxChain<BuffAsondeUp, DebuffAsondeTaunt>
{
}

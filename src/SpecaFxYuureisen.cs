/// <summary>
/// Binds the chain effect base to the BuffYuureisen and DebuffYuureisen pair, adding no members of
/// its own.
/// </summary>
public sealed class SpecaFxYuureisen : SpecaFxChain<BuffYuureisen, DebuffYuureisen> { }

/// <summary>
/// DeckData.Validate の結果.
/// </summary>
public enum DeckError
{
	NoError,
	CostOver,
	NotEnough,
}

/// <summary>
/// NetworkView のグループ. Basic (1) は戦闘のオブジェクト.
/// </summary>
public enum NetworkGroup
{
	Basic = 1,
}

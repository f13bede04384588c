/// <summary>
/// 戦場全体の状態. weather は天候 (0 ~ 10).
/// </summary>
public class PartyManager
{
	public static readonly PartyManager instance = new PartyManager();

	public int weather;
}

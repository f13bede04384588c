/// <summary>
/// サーバーから NotifyConnectionError で送られるエラー.
/// </summary>
public enum ConnectionError
{
	VersionMismatch = 0,
	AlreadyInBattle = 1,
	WaitingTimeOut = 2,
}

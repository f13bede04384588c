/// <summary>
/// スペカの追加行動の状態 (BattleManager.SetExtraSpecaActionRP の値).
/// </summary>
public enum ExtraSpecaAction
{
	Ready = 0,
	True = 1,
	False = 2,
}

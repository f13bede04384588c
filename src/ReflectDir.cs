/// <summary>
/// BattleManager.ClampInField で当たったフィールドの壁.
/// </summary>
public enum ReflectDir
{
	None,
	XAxis,
	ZAxis,
}

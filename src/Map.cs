using UnityEngine;

/// <summary>
/// 戦闘フィールドの地形.
/// </summary>
public class Map
{
	public static readonly Map instance = new Map();

	/// <summary>
	/// position から前方へたどり、フィールド内に収まる位置を返す.
	/// </summary>
	public Vector3 TraceForward(Vector3 position)
	{
		BattleManager.ClampInField(ref position);
		return position;
	}
}

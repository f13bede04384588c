/*
 * Defines the network manager prefab, which holds the manager component, the shared battle data
 * and four sounds for players joining, leaving, being assigned and resigning. Place puts one copy
 * in the scene unless a NetworkManager is already present.
 */
using UnityEngine;

/// <summary>
/// NetworkManager のプレハブ (NetworkView, BattleData, 効果音). ロビーに置かれ、以後は DontDestroyOnLoad で残る.
/// </summary>
public static class NetworkManagerPrefab
{
	public static GameObject Get()
	{
		return Assets.Prefab("Network Manager", p =>
		{
			var manager = p.AddComponent<NetworkManager>();
			manager.battleData = BattleDataAsset.Get();
			manager.playerConnectingSE = Assets.Sound("se_player_connect", 0.5f);
			manager.playerDisconnectSE = Assets.Sound("se_player_disconnect", 0.5f);
			manager.assignBattlePlayerSE = Assets.Sound("se_assign", 0.3f);
			manager.resignBattlePlayerSE = Assets.Sound("se_resign", 0.3f);
		});
	}

	/// <summary>
	/// シーンに置く. 既にあればそれを使う.
	/// </summary>
	public static void Place()
	{
		// The copy is renamed because Instantiate adds "(Clone)" to the name.
		if (!Object.FindObjectOfType<NetworkManager>()) Object.Instantiate(Get()).name = "Network Manager";
	}
}

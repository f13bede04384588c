/*
 * Syncs a party root's horizontal position over a NetworkView. The writer sends x and z only while
 * the party can move and has moved. The reader applies a position only if the message is under 0.2
 * seconds old, and keeps its local y.
 */
using UnityEngine;

[RequireComponent(typeof(NetworkView))]
public class BattleCharSync
	: MonoBehaviour
{
	public PartyBehaviour party;
	public Transform root;

	float lastX = 0f;
	float lastZ = 0f;

	void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		var pos = root.position;
		if (stream.isWriting)
		{
			if (!party.isMovable)
			{
				return;
			}
			if (pos.x == lastX && pos.z == lastZ) // 動いていなければ更新しない.
			{
				return;
			}

			lastX = pos.x;
			lastZ = pos.z;

			stream.Serialize(ref pos.x);
			stream.Serialize(ref pos.z);

		}
		else
		{
			if (Network.time - info.timestamp < 0.2) // Large lag の発生
			{
				stream.Serialize(ref pos.x);
				stream.Serialize(ref pos.z);
				root.position = pos;
			}
		}
	}
}

/*
 * Moves the party object toward a destination each frame until it arrives, then removes itself.
 * Initialize resolves conflicts with other movement components and sets the target. The Start
 * coroutine then waits while the party cannot move, and otherwise advances, turns and drives the
 * "moving" animation flag.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// BattleChar が target へ移動するまでループする. target に到達. range に入ったら destroy (stopState へ遷移される)
/// </summary>
public sealed class BattleCharMove
	: BattleCharState
{

	public Vector3 destination
	{
		get;
		private set;
	}

	/// <summary>
	/// Destroys every BattleCharFollow and every other BattleCharMove on this object. If another
	/// move already has the same destination, this new component is destroyed instead, so the
	/// running move continues.
	/// </summary>
	public void Initialize(Vector3 destination)
	{
		// 実行前に全てのコンポーネントを消す
		foreach (var component in GetComponents<BattleCharFollow>())
		{
			DestroyImmediate(component);
		}

		foreach (var component in GetComponents<BattleCharMove>())
		{
			if (component == this)
				continue;

			if (component.destination == destination) // 同値だったら実行しない
			{
				DestroyImmediate(this);
				return;
			}
			else
			{
				DestroyImmediate(component);
			}
		}

		// 目的地に自分が居れば実行しない.
		if (destination == transform.position && !party.isInBase)
		{
			ExitState();
		}
		else
		{

			// デバフの効果で目的地補正が入る

			var debuff = party.GetComponent<DebuffYuureisen>();
			if (debuff)
			{
				debuff.ClampInRange(ref destination);
			}

			this.destination = destination; // 遅延あり
		}
	}

	public override void ExitState()
	{
		if (currentChar)
		{
			currentChar.mainAnimator.SetBool("moving", false);
		}
		DestroyImmediate(this);
	}
	IEnumerator Start()
	{
		Vector3 lastpos;
		Vector3 dir;
		float dist;
		while (true)
		{
			if (!enabled || !party.isMovable || party.isInBase)
			{
				yield return null; // 行動可能性を随時チェック
				continue;
			}
			if (currentChar)
			{
				currentChar.mainAnimator.SetBool("moving", true);
			}

			lastpos = transform.position;
			dir = destination - lastpos;
			dist = dir.magnitude;

			if (dist == 0f)
				break;

			// The step covers moveSpeed * deltaTime along the line. Example: speed 4, distance 2,
			// deltaTime 0.1 gives factor 0.2, a move of 0.4 units; a factor reaching 1 means the
			// target is within this frame's reach.
			float factor = Mathf.Clamp01(party.status.moveSpeed / dist * BattleTime.deltaTime);

			if (factor >= 1f)
			{
				transform.position = destination;
				break;
			}

			transform.position = Vector3.Lerp(lastpos, destination, factor);
			// TurnSpeed is in degrees per second, so the facing turns at most 1080 * deltaTime
			// degrees each frame.
			transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir), BattleTime.deltaTime * TurnSpeed);

			yield return null;
		}
		ExitState();
	}
}

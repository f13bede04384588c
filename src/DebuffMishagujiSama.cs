/*
 * A base-barring debuff with effect fields and an OnEnterBase handler that dismisses it.
 */
using UnityEngine;

public sealed class DebuffMishagujiSama : DebuffDontEnterBase
{
	GameObject fx;
	GameObject fxPrefab;

	void OnEnterBase()
	{
		Dismiss();
	}
}

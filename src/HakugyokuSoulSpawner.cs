/*
 * Calls Spawn at Start and whenever the countdown timer drops to zero or below, counting in battle
 * time while a BattleManager exists and in frame time otherwise.
 */
using UnityEngine;

public partial class HakugyokuSoulSpawner : MonoBehaviour
{
    public GameObject soulPrefab;

    float timer = 0;

    void Start()
    {
        Spawn();
    }

    void Update()
    {
        if (BattleManager.instance) {
            timer -= BattleTime.deltaTime;
        } else {
            timer -= Time.deltaTime;
        }
        if (timer <= 0) {
            Spawn();
        }
    }
}

/*
 * Calls Spawn at Start and whenever the timer, counted down in battle time, drops to zero or
 * below.
 */
using UnityEngine;

public partial class StairSoulSpawner : MonoBehaviour
{
    public GameObject soulPrefab;

    float timer = 0;

    void Start()
    {
        Spawn();
    }
    
    void Update()
    {
        if ((timer -= BattleTime.deltaTime) <= 0)
            Spawn();
    }
}

/*
 * Drops a soul at the spawner's pose, then rearms timer for 2 to 4 seconds.
 */
using UnityEngine;

public partial class StairSoulSpawner
{
    // 階段の上から一定間隔で魂が降りてくる
    void Spawn()
    {
        Instantiate(soulPrefab, transform.position, transform.rotation);
        timer = Random.Range(2f, 4f);
    }
}

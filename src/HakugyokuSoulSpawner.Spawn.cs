/*
 * Spawns a soul at a random point in a 16-unit square around the spawner, level with it, then
 * resets timer to 1 to 3 seconds.
 */
using UnityEngine;

public partial class HakugyokuSoulSpawner
{
    // 庭のあちこちから魂がふわりと出てくる
    const float Radius = 8f;

    void Spawn()
    {
        var offset = new Vector3(Random.Range(-Radius, Radius), 0f, Random.Range(-Radius, Radius));
        Instantiate(soulPrefab, transform.position + offset, transform.rotation);
        timer = Random.Range(1f, 3f);
    }
}

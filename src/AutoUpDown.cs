/*
 * Bobs the object along local Y around the position it had at Awake, following a sine of
 * accumulated time times speed, scaled by range.
 */
using UnityEngine;

public class AutoUpDown : MonoBehaviour
{
    public float range = 1f;
    public float speed = 1f;
    public bool randomStart = false;

    private Vector3 iniPos;
    private float elapsedTime; // 相対的な累積時刻

	void Awake()
    {
        iniPos = transform.localPosition;
        // With randomStart the clock starts at a random time between 0 and 2π, so objects fall out
        // of step; otherwise it starts at the game time at Awake, so objects created together move
        // in phase.
        if (randomStart)
            elapsedTime = Random.Range(0f, 2f * Mathf.PI);	// スタート時刻のズレ
        else
            elapsedTime = Time.time;			    // オブジェクトの生成時刻の同調
    }

    void Update()
    {
        transform.localPosition = iniPos + new Vector3(0f, Mathf.Sin(elapsedTime * speed) * range, 0f);
        elapsedTime += Time.deltaTime;			    // Update毎の加算ばらつきはほぼ問題なし
    }
}

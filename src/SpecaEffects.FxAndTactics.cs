/*
 * Draws a line from caster to victim through three anchors that sway sideways, redrawing every
 * frame until either actor dies or its typed buff or debuff is gone, then destroys itself. It also
 * holds two short visual effects and three tactics routines. The two music routines derive a
 * duration from the caster's INT, apply tiered buffs per target through ApplyMusicEffect, then set
 * the cooldown to that same duration. The trap routine aims the camera at a point ahead of the
 * caster and sets a trap there when the caster is player controlled.
 */
using UnityEngine;
using System;
using System.Collections;

public class SpecaEffectsAttribute : PropertyAttribute
{
    public SpecaEffectsAttribute()
    {
        // nop
    }
}

/// <summary>
/// Caster and victim are only set by Initialize, so it must run before Start first resumes, for
/// example right after instantiation.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class SpecaFxChain<BuffT, DebuffT> : MonoBehaviour
    where BuffT : BuffEffect
    where DebuffT : BuffEffect
{
    public LineRenderer line;
    public Transform[] anchors = new Transform[3];
    public Rigidbody[] nodes = new Rigidbody[3];

    public Transform begin;
    public Transform end;
    private BattleActor caster;
    private BattleActor victim;
    private BuffEffect casterBuff;
    private BuffEffect victimBuff;

    private static readonly Vector3 yOffset = new Vector3(0, 1.25f, 0);

    private void UpdateAnchorPos()
    {
        Vector3 beginTR = begin.position + yOffset;
        Vector3 endTR = end.position + yOffset;

        // The middle anchor sits at the midpoint and sways up to 0.2 units along world x. The
        // outer anchors are midpoints between each end and the swaying middle, so they follow at
        // half that sway.
        anchors[1].position = (beginTR + endTR) / 2;
        anchors[1].position += Vector3.right * Mathf.Sin(Time.time * 3) * 0.2f;
        anchors[0].position = (beginTR + anchors[1].position) / 2;
        anchors[2].position = (endTR + anchors[1].position) / 2;
    }

    public void Initialize(PartyBehaviour caster, BattleActor victim, float time)
    {
        this.caster = caster;
        this.victim = victim;

        begin = caster.leaderCharRoot.transform;
        if (victim is PartyBehaviour)
            end = (victim as PartyBehaviour).leaderCharRoot.transform;
        else
            end = victim.transform;

        UpdateAnchorPos();

        // Nodes are placed on the anchors once here; afterwards the line reads node positions, not
        // the anchors.
        for (int i = 0; i < nodes.Length; ++i)
            nodes[i].GetComponent<Rigidbody>().MovePosition(anchors[i].position);
    }

    IEnumerator Start()
    {
        // Polls once per frame until the component appears, using Unity's destroyed-object check;
        // the victim is polled only after the caster's buff is found.
        while (!casterBuff)
        {
            casterBuff = caster.GetComponent<BuffT>();
            yield return null;
        }

        while (!victimBuff)
        {
            victimBuff = victim.GetComponent<DebuffT>();
            yield return null;
        }

        for (; ; )
        {
            yield return null;
            // 強制的に消滅するケース
            // ・術者が死んでいる場合
            // ・対象が死んでいる場合
            // ・術者に初期付与されたバフが解除された場合
            // ・対象に初期付与されたデバフが解除された場合
            if (caster.isAlive && victim.isAlive && casterBuff && victimBuff)
            {
                UpdateAnchorPos();
                line.SetPosition(0, begin.position + yOffset);
                for (int i = 0; i < nodes.Length; ++i)
                    line.SetPosition(i + 1, nodes[i].position);
                // Index 4 assumes the line renderer has five points: begin, three nodes, then end.
                line.SetPosition(4, end.position + yOffset);
            }
            else
            {
                // The victim's debuff is dismissed only when the caster side ended; if the victim
                // died or lost its debuff, the object is just destroyed.
                if (!caster.isAlive || !casterBuff)
                {
                    if (victimBuff)
                        victimBuff.Dismiss();
                }
                Destroy(gameObject);
                break;
            }
        }
    }
}

public class SpecaFxNightBird : MonoBehaviour
{
    public Renderer sphere;
    public AudioClip startSE;
    public AudioClip biteSE;
    public ParticleSystem biteFx;

    IEnumerator Start()
    {
        // 表示キャンセル
        sphere.enabled = false;
        yield return new WaitForSeconds(0.5f);
        // 表示
        sphere.enabled = true;
        yield break;
    }

    void Update()
    {
        // While paused, the sphere keeps its last scale.
        if (Time.timeScale == 0) return;
        // Each axis is picked independently every frame, in the range 1.8 to 2.2.
        sphere.transform.localScale = new Vector3(
            UnityEngine.Random.Range(1.8f, 2.2f),
            UnityEngine.Random.Range(1.8f, 2.2f),
            UnityEngine.Random.Range(1.8f, 2.2f));
    }
}

public class SpecaFxNuclearCaution : MonoBehaviour
{
    public UITexture texTop;
    public UITexture texBtm;

    IEnumerator Start()
    {
        yield return new WaitForSeconds(2);
        Destroy(gameObject);
    }

    void Update()
    {
        // Half a UV unit per second, with the top texture scrolling one way and the bottom the
        // other.
        float deltaX = Time.deltaTime * 0.5f;

        var topTexOffset = texTop.uvRect;
        topTexOffset.x += deltaX;
        texTop.uvRect = topTexOffset;

        var btmTexOffset = texBtm.uvRect;
        btmTexOffset.x -= deltaX;
        texBtm.uvRect = btmTexOffset;
    }
}

public static partial class SpecaEffects
{
    #region Music/[B]Peasant Rush!
    /// <summary>
    /// プレイヤーが操作しているパーティーを強化する。
    /// </summary>
    /// <param name="speca"></param>
    /// <param name="param"></param>
    static IEnumerator Tactics_4_0(SpecaBehaviour speca, Params param)
    {
        // スキル効果時間：7＋α（INTが7上がるごとに5上がる）
        int time = 7 + param.caster.status.INT * 5 / 7;
        // Integer division: INT 10 gives 7 + 50 / 7 = 14, and INT 14 gives 17.
        var routine = ApplyMusicEffect(speca, param, (target, level) =>
        {
            if (level >= 3)
            {
                // 全パーティ大量回復＋持久力強化
                target.Heal(param.caster, 250, true);
                target.AddBuff<BuffFazioli>(param.caster, duration: time);
            }
            else if (level == 2)
            {
                // 全パーティ中回復＋持久力強化
                target.Heal(param.caster, 150, false);
                target.AddBuff<BuffRegene>(param.caster, 15, time);
            }
            else
            {
                // 全パーティ持久力強化
                target.AddBuff<BuffRegene>(param.caster, 15, time);
            }
        });
        // Draining the routine by hand forwards each yielded value to this coroutine's runner, so
        // the cooldown starts only after the music effect completes.
        while (routine.MoveNext())
            yield return routine.Current;
        // 再詠唱短縮
        speca.SetCooldownTime(time);
        yield break;
    }
    #endregion

    #region Music/[A]Close Calling
    /// <summary>
    /// プレイヤーのパーティを強化する。
    /// </summary>
    /// <param name="speca"></param>
    /// <param name="param"></param>
    static IEnumerator Tactics_3_0(SpecaBehaviour speca, Params param)
    {
        // スキル効果時間：7＋α（INTが7上がるごとに5上がる）
        int time = 7 + param.caster.status.INT * 5 / 7;
        var routine = ApplyMusicEffect(speca, param, (target, level) =>
        {
            if (level >= 3)
            {
                // 全パーティ強化（行動速度上げ＋被ダメージ減少＋幻影）
                target.AddBuff<BuffHinoPhantasm>(param.caster, amount: 0, duration: time);
            }
            else if (level == 2)
            {
                // 全パーティ強化（行動速度＋＋吸血）
                target.AddBuff<BuffAbsorb>(param.caster, 15, time);
            }
            else
            {
                // 全パーティ強化（吸血）
                target.AddBuff<BuffAbsorb>(param.caster, 10, time);
            }
        });
        while (routine.MoveNext())
            yield return routine.Current;
        // 再詠唱短縮
        speca.SetCooldownTime(time);
        yield break;
    }
    #endregion

    #region Speca/後戸の国「バックドア　」
    /// <summary>
    /// 任意の地点に武装結界Trapを展開する。
    /// </summary>
    /// <param name="speca"></param>
    /// <param name="param"></param>
    static IEnumerator Tactics_5_A(SpecaBehaviour speca, Params param)
    {
        // Target point is the caster's position offset by the given direction scaled by distance.
        var position = param.caster.position + param.direction * param.distance;
        // カメラを離す
        var cam = BattleManager.instance.battleCamera;
        cam.SetDistance(CamDistWide, true);
        // カメラを対象へ移動する
        cam.SetPos(position);
        // 術者がプレイヤー操作の場合は罠を生成する
        if (param.caster.isUnderControl)
            SetupTrap(param, 0, position, Quaternion.identity, 4f);
        // スペカ再詠唱開始
        yield return new WaitForSeconds(DefaultEffectTime);
        // The cooldown starts only after the effect wait, not at cast.
        speca.SetCooldownTime(InstantCoolDown);
        yield break;
    }
    #endregion
}

/*
 * A base class for timed traps: Initialize places the trap under its team root, sets its lifetime
 * and summoner, and then calls the subclass's OnInitialize. Update counts the lifetime down with
 * battle time and calls OnUpdate while time remains. When the time runs out, the controlling
 * instance calls Die, which broadcasts OnGameOver so every peer runs the subclass's DieCoroutine.
 * Awake must have set batman before Initialize uses it.
 */
using System.Collections;


[UnityEngine.SelectionBase]
public abstract class TrapObjectBehaviour : NetworkActor
{
    private float timeRemain_;
    private PartyBehaviour summoner_;
    private BattleChar summonerChar_;
    private BattleManager batman_;

    protected abstract void OnInitialize();
    protected abstract void OnUpdate();

    public UnityEngine.Vector3 position { get { return transform.position; } }
    protected abstract IEnumerator DieCoroutine();

    public int timeRemain
    {
        // The remaining time is rounded up, so 0.2 seconds reads as 1.
        get { return UnityEngine.Mathf.CeilToInt(timeRemain_); }
    }

    public bool isAlive
    {
        get { return timeRemain_ > 0.0f; }
    }

    public PartyBehaviour summoner
    {
        get { return summoner_; }
        private set { summoner_ = value; }
    }

    public BattleChar summonerChar
    {
        get { return summonerChar_; }
        private set { summonerChar_ = value; }
    }

    protected BattleManager batman
    {
        get { return batman_; }
        private set { batman_ = value; }
    }

    protected override void Awake()
    {
        base.Awake();

        batman = BattleManager.instance;
    }

    public void Initialize(PartyBehaviour summoner, int charIndex, float time)
    {
        transform.SetParent(batman.teamRoot[summoner.teamID], false);

        timeRemain_ = time;

        this.summoner = summoner;
        this.summonerChar = summoner.GetCharByIndex(charIndex);

        // OnInitialize runs after the summoner is set, because subclasses read summoner and its
        // team color.
        OnInitialize();
    }

    void Update()
    {
        // Once the time reaches zero, this returns early, so Die is triggered at most once from
        // here.
        if (batman.isGameOver || !isAlive)
        {
            return;
        }

        timeRemain_ -= BattleTime.deltaTime;
        if (timeRemain_ > 0.0f)
        {
            OnUpdate();
        }
        else if (isUnderControl)
        {
            Die();
        }
    }

    public void Die()
    {
        timeRemain_ = 0.0f;

        if (isUnderControl)
        {
            JALDADOR.NetworkUtility.RPC(this, UnityEngine.RPCMode.All, OnGameOver);
        }
    }

    [UnityEngine.RPC]
    private void OnGameOver()
    {
        // Peers zero the lifetime too, so their Update also stops.
        timeRemain_ = 0.0f;

        StartCoroutine(DieCoroutine());
    }
}

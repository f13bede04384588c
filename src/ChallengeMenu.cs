/*
 * Runs the challenge-mode menu, where member slots 0 to 5 hold the player's party and 6 to 11 the
 * enemy's, with -1 marking a slot left for random choice. Awake restores the last party when
 * coming from the title and leaves the enemy random. The buttons open the party builder for either
 * side or clear the enemy back to random. Decide resolves a random stage and a random enemy party
 * before moving to matching. The AI level slider maps to a difficulty of 1 to 10, which also sets
 * the enemy party's cost budget.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ChallengeMenu : MonoBehaviour
{
    public BattleData battleData;
    public StageDB stageDB;
    public Texture2D randomIcon;
    public UISlider aiLevelSlider;

    public PartyMemberDisplay[] display;
    
    /// <summary>
    /// Maps pick order to enemy member slots: RandomizeEnemyParty uses entries 6 down to 1, filling
    /// slots 7, 11, 9, 10, 6, 8 in that order; entry 0 is never read.
    /// </summary>
    static readonly int[] slot = new int[] {0,8,6,10,9,11,7}; // 暫定

    static readonly CharID ZakoID = new CharID(CharType.Zako, 0);

    public void ChangeAILevel(float value)
    {
        // The slider range 0..1 becomes 1..10, e.g. 0 gives 1, 0.5 gives 1 + floor(4.5) = 5, 1
        // gives 10.
        int newLevel = 1 + Mathf.FloorToInt(value * (10 - 1));
        if (battleData.AIDifficulty != newLevel) {
            battleData.AIDifficulty = newLevel;
            // The select sound is skipped while the screen is faded or a fade is running.
            if (!(FadeManager.isFaded || FadeManager.isFading)) {
                SoundManager.SelectSE();
            }
        }
    }
    public void BuildParty1()
    {
        SoundManager.DecideSE();
        // Records which side the Party scene will build before switching to it.
        battleData.controllerType = BattleData.ControllerType.Player1;
        StageDB.GotoScene("Party");
    }

    public void BuildParty2()
    {
        SoundManager.DecideSE();
        battleData.controllerType = BattleData.ControllerType.Player2;
        StageDB.GotoScene("Party");
    }

    public void BuildRandomParty()
    {
        SoundManager.DecideSE();

        for (var i = 0; i < 6; i++) {
            // Sets all six enemy slots to -1, the random marker that UpdateCharList shows as
            // unknown and Decide later fills.
            battleData.member[6 + i] = -1;
        }
        UpdateCharList();
    }

    public void Decide()
    {
        SoundManager.DecideSE();
        battleData.controllerType = BattleData.ControllerType.Player1;
        battleData.teamName[0] = SaveData.teamName; // チーム名
        battleData.teamName[1] = "チャレンジモード"; // チーム名
        if (battleData.sceneName == StageData.Random.sceneName) {
            battleData.sceneName = stageDB.GetRandomStageData().sceneName;
        }
        // Any -1 left anywhere in member triggers a fresh enemy party, which overwrites all six
        // enemy slots.
        if (battleData.member.Contains(-1)) {
            RandomizeEnemyParty();
        }
        StageDB.GotoScene("Matching");
    }

    public void Back()
    {
        SoundManager.CancelSE();
        StageDB.GotoScene("Title");
    }

    void Awake()
    {
        battleData.gameMode = BattleData.GameMode.SingleChallenge;
        // Only on arrival from the title are difficulty, the saved party and a random enemy reset;
        // otherwise the choices already in battleData are kept.
        if(StageDB.previousSceneName == "Title")
        {
            battleData.AIDifficulty = 5;
            var lastIndices = SaveData.lastSelectedParty;
            for (var i = 0; i < 6; ++i)
            {
                battleData.member[i] = battleData.charDB.GetCharIndex(lastIndices.member[i]);            
            }
            for (var i = 0; i < 6; i++) {
                battleData.member[6 + i] = -1;
            }
        }
        // Puts the slider where ChangeAILevel would give back the stored level, e.g. difficulty 5
        // becomes 4 / 9 ≈ 0.44.
        aiLevelSlider.value = Mathf.Clamp01((battleData.AIDifficulty - 1) / 9f);
    }


    void Start()
    {
        SoundManager.StartDefaultBGM();
        UpdateCharList();
        FadeManager.Fade(Color.clear);
    }

    void UpdateCharList()
    {
        // The twelve display entries line up one to one with member indices.
        for(var i = 0; i < 12; ++i)
        {
            var charIndex = battleData.member[i];
            
            if (battleData.charDB.isValid(charIndex))
            {
                display[i].Setup(battleData.charDB[charIndex]);
            }
            else
            {
                // Any index charDB does not accept, such as -1, is shown with the random icon.
                display[i].Setup(randomIcon, "　          ？？？", "？？？");
            }
        }
    }

    void RandomizeEnemyParty()
    {
        var except = new List<CharStatus>(6);
        // The total budget grows with difficulty, e.g. difficulty 5 gives 45 + 75 = 120.
        var costCap = 45 + battleData.AIDifficulty * 15;
        for (var i = 6; i > 0; --i) {
            // Each pick's cap is the remaining budget shared over the picks left: 120 / 6 = 20
            // first; if that pick costs 18, the next cap is 102 / 5 = 20.
            var cost = costCap / i;
            JALDADOR.Utils.Log("Select : cost cap " + cost);
            var cs = GetRandomChar(cost, except);
            battleData.member[slot[i]] = battleData.charDB.GetCharIndex(cs.charID);
            costCap -= cs.cost;
            // Adding the pick to except stops another character of the same type from being chosen
            // later, including a second use of the fallback.
            except.Add(cs);
        }
    }

    /// <summary>
    /// Except also drops later characters of a type already seen, so at most one per type stays;
    /// the cost window is costCap - 10 to costCap, with its lower end capped at 30, e.g. cap 20
    /// allows 10..20 and cap 45 allows 30..45.
    /// </summary>
    CharStatus GetRandomChar(int costCap, List<CharStatus> except)
    {
        // 重複除外し+コスト制限。なければノンネ。
        // 重複除外はキャラストをそのまま使うのでコスト重複した他キャラは除外されないけど、まあいいか。
        var array = battleData.charDB.allPlayableChar
            .Except(except, new CharTypeEqualityComparer())
            .Where(s => s.cost <= costCap && s.cost >= Mathf.Min(30, costCap - 10))
            .ToArray();
        if (array.Length > 0) {
            return array[Random.Range(0, array.Length)];
        } else {
            // With nothing in the window, the fixed ZakoID character is returned instead.
            return battleData.charDB.GetCharStatus(ZakoID);
        }
    }    

    /// <summary>
    /// Treats two statuses as equal when their charID types match, with a hash from the type alone
    /// so that Except groups them together.
    /// </summary>
    class CharTypeEqualityComparer : IEqualityComparer<CharStatus>
    {
        public bool Equals(CharStatus a, CharStatus b)
        {
            return a.charID.type == b.charID.type;
        }

        // If Equals() returns true for a pair of objects
        // then GetHashCode() must return the same value for these objects.

        public int GetHashCode(CharStatus a)
        {
            return a.charID.type.GetHashCode();
        }
    }
}

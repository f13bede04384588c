/*
 * Stores the game's scenarios as an editor asset and answers queries using 1-based scenario and
 * chapter IDs. Invalid IDs log an error and return a fallback value instead of throwing. Progress
 * queries combine the chapter lists with unlock and achievement flags from SaveData and with the
 * trigger tables in EventData, which uses 0-based indexes, so IDs are shifted by one at that
 * boundary. GetPlotData finds a chapter's plot for an event trigger and builds a placeholder plot
 * when none matches.
 */
using UnityEngine;
using System.Linq;

[System.Serializable]
public class PlotCommand
{
    public string[] param;
}

[System.Serializable]
public class PlotData
{
    /// <summary>
    /// Compared against the trigger's 0-based index in GetPlotData.
    /// </summary>
    public int triggerIndex;
    public PlotCommand[] commands = new PlotCommand[0];
}

[System.Serializable]
public class ChapterData
{
    public string chapterName;
    [TextArea(1, 5)]
    public string chapterDesc;
    public int tutorial;
    public bool isExtra;
    [SceneName(false)]
    public string sceneName;
    public AudioClip bgmIntro;
    public AudioClip bgmLoop;
    public DeckData enemy;
    public CharID[] eventChar;
    public PlotData[] plots = new PlotData[0];
}

[System.Serializable]
public class EventDB:ScriptableObject
{
    public ScenarioData[] db;

    private bool IsInvalidScenarioID(int scenarioID)
    {
        // IDs are 1-based: with three scenarios, 1 to 3 are valid, and 0 and 4 are rejected.
        return scenarioID <= 0 || scenarioID > db.Length;
    }

    private bool IsInvalidChapterID(int scenarioID, int chapterID)
    {
        // The scenario check runs first, so db[scenarioID - 1] is only indexed once the scenario
        // ID is known to be in range.
        return IsInvalidScenarioID(scenarioID) || chapterID <= 0 || chapterID > db[scenarioID - 1].chapters.Length;
    }

    public int GetScenarioCount()
    {
        return db.Length;
    }
    
    public string GetScenarioName(int scenarioID)
    {
        if (IsInvalidScenarioID(scenarioID))
        {
            Debug.LogError(string.Format("Accessing invalid scenario data. {0}", scenarioID));
            return "";
        }

        return db[scenarioID - 1].scenarioName;
    }
    public int GetChapterCount(int scenarioID)
    {
        if (IsInvalidScenarioID(scenarioID))
        {
            Debug.LogError(string.Format("Accessing invalid scenario data. {0}", scenarioID));
            return 0;
        }
        
        return db[scenarioID - 1].chapters.Length;
    }

    public int GetUnlockedChapterCount(int scenarioID)
    {
        if (IsInvalidScenarioID(scenarioID))
        {
            Debug.LogError(string.Format("Accessing invalid scenario data. {0}", scenarioID));
            return 0;
        }

        int chapNum = db[scenarioID - 1].chapters.Length;
        // Counts only the leading run of unlocked chapters. If chapters 1 and 2 are unlocked but 3
        // is locked, the result is 2 even when chapter 4 is unlocked.
        for (int i = 1; i <= chapNum; i++)
        {
            if (SaveData.IsChapterUnlocked(scenarioID, i))
            {
                continue;
            }
            else
            {
                return i - 1;
            }
        }
        return chapNum;
    }

    public bool IsScenarioCleared(int scenarioID)
    {
        if (IsInvalidScenarioID(scenarioID))
        {
            Debug.LogError(string.Format("Accessing invalid scenario data. {0}", scenarioID));
            return false;
        }

        int chapterNum = db[scenarioID - 1].chapters.Length;
        for (int i = 1; i <= chapterNum; i++)
        {
            var chapter = GetChapterData(scenarioID, i);
            // Reaching an extra chapter ends the check as cleared, so it and any later chapters
            // need not be unlocked. With chapters 1 and 2 normal and chapter 3 extra, unlocking 1
            // and 2 is enough.
            if (chapter.isExtra)
            {
                return true;
            }
            if (!SaveData.IsChapterUnlocked(scenarioID, i))
            {
                return false;
            }
        }
        return true;
    }

    public ChapterData GetChapterData(int scenarioID, int chapterID)
    {
        if (IsInvalidChapterID(scenarioID, chapterID))
        {
            Debug.LogError(string.Format("Accessing invalid scenario data. {0}-{1}", scenarioID, chapterID));
            return null;
        }

        return  db[scenarioID - 1].chapters[chapterID - 1];
    }
    
    public int GetAchivementCount(int scenarioID, int chapterID)
    {
        if (IsInvalidChapterID(scenarioID, chapterID))
        {
            Debug.LogError(string.Format("Accessing invalid scenario data. {0}-{1}", scenarioID, chapterID));
            return 0;
        }
        // EventData takes 0-based scenario and chapter indexes.
        return EventData.GetAchivementNum(scenarioID - 1, chapterID - 1);
    }

    public float GetAchivementProgress(int scenarioID, int chapterID)
    {
        if (IsInvalidChapterID(scenarioID, chapterID))
        {
            Debug.LogError(string.Format("Accessing invalid scenario data. {0}-{1}", scenarioID, chapterID));
            return 0;
        }
        int achiveNum = GetAchivementCount(scenarioID, chapterID);
        // A chapter with no achievements counts as complete, which also avoids dividing by zero
        // below.
        if (achiveNum <= 0)
        {
            return 1.0f;
        }
        float achivedCount = 0.0f;
        for (int i = 0; i < achiveNum; i++)
        {
            // SaveData numbers achievements from 1. For example, with 4 achievements of which 3
            // are open, the result is 0.75.
            if (SaveData.IsAchivementOpen(scenarioID, chapterID, i + 1))
            {
                achivedCount++;
            }
        }
        return achivedCount / achiveNum;
    }

    public CharID[] GetEventChar(int scenarioID, int chapterID, int triggerIndex)
    {
        // An invalid chapter makes GetAchivementCount return 0, so that case is rejected here as
        // well. triggerIndex is 0-based.
        if (triggerIndex >= GetAchivementCount(scenarioID, chapterID))
        {
            Debug.LogError(string.Format("Accessing invalid scenario data. {0}-{1}:{2}", scenarioID, chapterID, triggerIndex));
            return new CharID[0];
        }

        EventTrigger trigger = EventData.FindTrigger(scenarioID - 1, chapterID - 1, triggerIndex);
        if (trigger == null)
        {
            return new CharID[0];
        }
        return trigger.eventMembers;
    }

    public PlotData GetPlotData(EventTrigger trigger)
    {
        // trigger.id stores 0-based scenario and chapter indexes, so they are shifted to 1-based
        // IDs for validation.
        if (IsInvalidChapterID(trigger.id.scenario + 1, trigger.id.chapter + 1))
        {
            Debug.LogError(string.Format("Accessing invalid scenario data. {0}-{1}", trigger.id.scenario + 1, trigger.id.chapter + 1));
            return null;
        }

        // If several plots share the same triggerIndex, only the first in array order is used.
        var res = db[trigger.id.scenario].chapters[trigger.id.chapter].plots.FirstOrDefault(p => p.triggerIndex == trigger.id.index);
        if (res == null)
        {
            // The placeholder is built on each call and never stored in the chapter. Its first
            // line labels the trigger in 1-based form, so id (0, 1, 2) gives "Chapter 1-2:3". Its
            // second line says, in Japanese, that the plot data was not found.
            res = new PlotData();
            res.triggerIndex = trigger.id.index;
            res.commands = new PlotCommand[] {
                new PlotCommand(){param = new string[]{string.Format("Chapter {0}-{1}:{2}", trigger.id.scenario + 1, trigger.id.chapter + 1, trigger.id.index + 1)}},
                new PlotCommand(){param = new string[]{"プロットデータが見つかりません"}},
            };
        }
        return res;
    }
}

/*
 * Carries battle setup shared between scenes: mode, controller side, team names, onmyo choices and
 * the twelve chosen member ids. The character prefabs are loaded asynchronously by LoadChar, so
 * callers poll isLoaded before CreateBattleChar or GetBattleCharPrefab and release them with
 * UnloadChar. Onmyo effects are found by name on OnmyoEffects through reflection.
 */
using UnityEngine;
using System.Collections;
using System.Reflection;


/// <summary>
/// Battle シーン間で共有するデータ.
/// </summary>
public sealed class BattleData
	: ScriptableObject
{
	public enum GameMode
	{
		SingleTest, // 1人Debug
		SingleScenario, // キャンペーンゲーム
		SingleChallenge, // チャレンジゲーム
		MultiTest, // 2人Debug
		MultiIPMatch, // 固定戦
		MultiLobbyMatch, // 24対戦
		MultiRandomMatch, // 本対戦
	}

	public enum ControllerType
	{
		Player1,
		Player2,
		Spectator,
	}

	[SerializeField]
	public CharDB charDB;

	[SerializeField]
	public OnmyoDB onmyoDB;

	[SerializeField]
	public GameMode gameMode;

	[SerializeField]
	public ControllerType controllerType;

	[SerializeField]
	public int AIDifficulty;

	[SerializeField]
	public string[] teamName = new string[2];

	[SerializeField]
	public OnmyoDama[] onmyoDama = new OnmyoDama[2];

	[SerializeField]
	public AudioClip overrideIntro;

	[SerializeField]
	public AudioClip overrideBGM;

	[SerializeField, SceneName(true)]
	public string sceneName;

	public const int TeamMemberSize = 6;
	/// <summary>
	/// The members of both teams, six each. The team is memberIndex / TeamMemberSize, so index 7
	/// belongs to team 1.
	/// </summary>
	public const int MemberSize = 12;

	/// <summary>
	/// 自分のチーム番号.
	/// </summary>
	public int controllerTeamID
	{
		get
		{
			// The enum order gives Player1 0, Player2 1 and Spectator 2.
			return (int)controllerType;
		}
	}

	/// <summary>
	/// 引数のチーム番号を持つチームは自分であるか.
	/// </summary>
	public bool IsOwnerTeam(int teamID)
	{
		return teamID == controllerTeamID;
	}

	/// <summary>
	/// チームメンバー番号 (0 ~ 11) を受けて、CharStatus データを返す.
	/// </summary>
	public CharStatus GetCharStatus(int memberIndex)
	{
		// The id is not checked with isValid here.
		return charDB[member[memberIndex]];
	}

	/// <summary>
	/// 保存する.
	/// </summary>
	[SerializeField]
	public int[] member = new int[MemberSize];

	[System.NonSerialized]
	GameObject[] prefabs;

	/// <summary>
	/// ロード済みでプレハブの生成が可能か.
	/// </summary>
	public bool isLoaded
	{
		get
		{
			if (prefabs == null)
			{
				return false;
			}
			// Slots with invalid ids need no prefab, so only valid members count toward being
			// loaded.
			for (int i = 0; i < MemberSize; i++)
			{
				if (charDB.isValid(member[i]) && prefabs[i] == null)
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Member プロパティの値を元にキャラを取得を開始する.
	/// </summary>
	public void LoadChar(MonoBehaviour loader)
	{
		if (prefabs != null)
		{
			Debug.LogError("BattleData has been already loaded!");
			return;
		}

		AssetBundleLoader.LoadCommon();
		prefabs = new GameObject[MemberSize];
		for (int i = 0; i < MemberSize; i++)
		{
			if (!charDB.isValid(member[i]))
			{
				continue;
			}
			// Each closure captures its own copy of the index, so each callback fills its own
			// slot.
			var memberIndex = i;
			// font shader のゴミを、コモンfontを共有することで解決.
			var status = charDB[member[i]];
			loader.StartCoroutine(AssetBundleLoader.Load(status.assetName, o =>
				{
					o.GetComponent<BattleChar>().SetCharStatus(status);
					prefabs[memberIndex] = o;
				}));
		}
	}

	/// <summary>
	/// ロードしたキャラをアンロードする.
	/// </summary>
	public void UnloadChar()
	{
		if (prefabs == null)
		{
			Debug.LogError("BattleData has been already unloaded!");
			return;
		}
		for (int i = 0; i < MemberSize; i++)
		{
			DestroyImmediate(prefabs[i]);
			prefabs[i] = null;
		}
		prefabs = null;
		AssetBundleLoader.UnloadAll(); // 共通AssetBundleもアンロード
	}

	/// <summary>
	/// チームメンバー番号を指定して BattleChar をインスタンス化する.
	/// この関数の実行前にチームメンバーのロードが必須.
	/// </summary>
	public BattleChar CreateBattleChar(int memberIndex)
	{
		// Debug.Break only pauses the editor; the method keeps running after logging.
		if (!charDB.isValid(member[memberIndex]))
		{
			Debug.LogError("Member[" + memberIndex + "] is not valid. (" + member[memberIndex] + ")");
			Debug.Break();
		}
		if (prefabs == null || prefabs[memberIndex] == null)
		{
			Debug.LogError("BattleData has not been loaded! index = " + memberIndex);
			Debug.Break();
		}
		var battleChar = JALDADOR.Utils.Instantiate<BattleChar>(prefabs[memberIndex]);
		// The team number comes from the member index by integer division.
		battleChar.Initialize(memberIndex / TeamMemberSize, charDB[member[memberIndex]]);
		return battleChar;
	}

	/// <summary>
	/// チームメンバー番号を指定して BattleChar の勝手アカなプレハブを取得する.
	/// CreateBattleChar よりも負荷が軽い処理.
	/// </summary>
	public BattleChar GetBattleCharPrefab(int memberIndex)
	{
		if (prefabs == null || prefabs[memberIndex] == null)
		{
			Debug.LogError("BattleData has not been loaded! index = " + memberIndex);
			Debug.Break();
		}
		return prefabs[memberIndex].GetComponent<BattleChar>();
	}

	public OnmyoData GetOnmyoData(int teamID)
	{
		var yan = onmyoDama[teamID].yan;
		if (0 <= yan && yan < onmyoDB.dbYan.Length)
		{
			return onmyoDB.dbYan[yan];
		}
		return null;
	}

	public void ApplyOnmyoBuff(BattleActor target)
	{
		// Out-of-range yin indices apply nothing. Otherwise the public static OnmyoEffects method
		// named by data.effect is called with (target, data). An empty or unknown name does
		// nothing.
		if (0 > onmyoDama[target.teamID].yin || onmyoDama[target.teamID].yin >= onmyoDB.dbYin.Length)
		{
			return;
		}
		var data = onmyoDB.dbYin[onmyoDama[target.teamID].yin];
		var methodName = data.effect;
		var method = string.IsNullOrEmpty(methodName) ? null : typeof(OnmyoEffects).GetMethod(methodName, BindingFlags.Public | BindingFlags.Static);
		if (method != null)
		{
			method.Invoke(null, new object[] { target, data });
		}
	}

	public IEnumerator GetOnmyoAction(int teamID)
	{
		// An out-of-range yan index, which GetOnmyoData answers with null, gives no action.
		var data = GetOnmyoData(teamID);
		if (data == null) return null;
		var methodName = data.effect;
		var method = string.IsNullOrEmpty(methodName) ? null : typeof(OnmyoEffects).GetMethod(methodName, BindingFlags.Public | BindingFlags.Static);
		// The effect method receives the team id and data; a result that is not an IEnumerator
		// gives null.
		return method == null ? null : method.Invoke(null, new object[] { teamID, data }) as IEnumerator;
	}
}

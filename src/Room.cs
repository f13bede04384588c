/*
 * Drives the network lobby screen: RoomMenu polls NetworkManager every frame, keeps one
 * RoomListItem row per active player in a dictionary, and pushes each player's team ID into that
 * row. A team ID below 2 means the player has declared for a team, and 2 or more means undecided.
 * Both classes branch on that split to gate party editing, leaving and the join checkbox. Rows
 * also show each player's ping level and, on the host, a kick button. Only the host keeps the
 * team-order toggles and the start button, which is enabled once NetworkManager reports ready.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq; // LINQ使う時ねー

/// <summary>
/// One lobby row bound to a single NetworkPlayer. Setup must run before Update reads playerID for
/// the ping display.
/// </summary>
public class RoomListItem : MonoBehaviour {
	// チーム色
	private static readonly Color[] teamColor = {
		JALDADOR.Utils.ColorRGB(0,32,128),
		JALDADOR.Utils.ColorRGB(150,16,0),
	};
	// ネット状態通知色（無効時）
	private static readonly Color DisabledNetStatColor = JALDADOR.Utils.ColorRGB(16,16,16);

	public UIButton playerCheckButton;	// 出陣ボタン
	public GameObject playerCheckBox;	// 参加前
	public GameObject playerCheckMark;	// 参加後
	public UISprite[] netStat;			// ネットワーク接続状態指標
	public GameObject netStatUnknown;	// ネットワーク接続状態指標（値が取れないとき）
	public UILabel teamName;			// チーム名
	public UIButton kickButton;			// 蹴り出しボタン（ホストの場合のみ有効）
	public AudioClip kickSE;			// 蹴出し実行時の音
	public UITexture colorOverlay;		// チーム色を表すオーバーレイ

	/// <summary>
	/// Set only by Setup; RequestBattle, KickPlayer and Update all act on this player.
	/// </summary>
	private NetworkPlayer playerID;		// ネットワーク接続ID

	// 出陣イベント
	public void RequestBattle() {
		// Works as a toggle. An undecided player (team ID 2 or more) declares only if the saved
		// party validates against the shared character DB; a player already on a team withdraws
		// instead.
		if(NetworkManager.GetTeamID(playerID) >= 2) {			
			if(SaveData.lastSelectedParty.Validate(NetworkManager.charDB) != DeckError.NoError) {
				// 不正なパーティで出陣表明しようとした
				SoundManager.NoticeSE();
				SystemMenu.ShowDialog("不正なパーティ","選択中のパーティではバトルに参加できません。\nパーティ編成画面でパーティを組み直して下さい。");
			}else{
				// 出陣表明
				NetworkManager.RequestBattle();
			}
		}else{
			// 出陣受付取消
			NetworkManager.DeclineBattle();
		}
	}

	// 蹴り出しイベント
	public void KickPlayer() {
		// 蹴り出し音再生
		SoundManager.PlaySE(kickSE);
		// 対象プレイヤーの通信を切断
		NetworkManager.CloseConnection(playerID);
	}

	// 設定
	public void Setup(NetworkPlayer id, string name) {
		// ネットワークIDの取得
		playerID = id;
		// プレイヤー名の表示
		teamName.text = name;
		// とりあえず未定状態
		SetBattlePlayerState(2);
		// ホストならプレイヤーIDに基づいて蹴りボタンを表示（ただし対象が自分自身（＝ホスト）の場合は除く）
		kickButton.gameObject.SetActive(Network.isServer && playerID != Network.player);
	}

	// バトル参加状態設定
	public void SetBattlePlayerState(int teamID) {
		// Only IDs 0 and 1 reach the teamColor lookup. The activeSelf checks let RoomMenu call
		// this every frame without redoing work once the row already shows that state.
		if(teamID < 2) {
			if(!playerCheckMark.activeSelf) {
				// 出陣表明時はマークとチーム色を表示
				playerCheckMark.SetActive(true);
				colorOverlay.color = teamColor[teamID];
				colorOverlay.gameObject.SetActive(true);
			}
		}else{
			if(playerCheckMark.activeSelf) {
				// ただし、出陣取消の場合はマークを消してから処理
				playerCheckMark.SetActive(false);
				colorOverlay.gameObject.SetActive(false);
			}
			// Only the local player's own row gets a usable checkbox, and even that is locked
			// while matching is ready.
			if(playerID == Network.player) {
				if(NetworkManager.isReady) {
					// マッチング中は再度のチーム選択不可
					playerCheckButton.isEnabled = false;
					playerCheckBox.SetActive(false);
				}else{
					// ローカルプレイヤーの時はチェックボックスを表示（マッチング中は不可）
					playerCheckButton.isEnabled = true;
					playerCheckBox.SetActive(true);
				}
			}else{
				// ローカルプレイヤー以外の時はチェックボックスを表示しない（リモートプレイヤーの操作は禁止）
				playerCheckButton.isEnabled = false;
				playerCheckBox.SetActive(false);
			}
		}
	}

	// 毎フレームの処理
	private void Update () {
		// ネットワーク接続状態
		int statLevel = NetworkManager.GetNetStatLevel(NetworkManager.GetLastPing(playerID));
		// Levels of 3 or more stay green, 2 is yellow and 1 is red. Bars with an index below the
		// level light up, so level 2 lights bars 0 and 1 in yellow and dims bar 2. Level 0 dims
		// all three bars and shows the unknown marker.
		Color statColor = Color.green;
		if(statLevel == 2) statColor = Color.yellow;
		else if(statLevel == 1) statColor = Color.red;
		for(int i=0;i<3;i++) {
			if(i < statLevel) netStat[i].color = statColor;
			else netStat[i].color = DisabledNetStatColor;
		}
		netStatUnknown.SetActive(statLevel == 0);
	}
}

/// <summary>
/// Lobby screen controller. It owns the player rows and reflects NetworkManager's ready state in
/// the party, start and back actions.
/// </summary>
public class RoomMenu : MonoBehaviour {
	public BattleData battleData;	// バトルデータ
	public StageDB stageDB;			// ステージ情報
	
	public UIButton partyBuildButton;		// パーティ編成移行ボタン
	public UILabel roomName;				// ルーム名
	public UIToggle[] teamOrderSelector;	// チーム割り当て方法トグル（ランダム or チーム順）
	public GameObject listItemContainer;	// 参加者リスト
	public GameObject listItemPrefab;		// 参加者リストアイテムプレハブ
	public UIButton startButton;			// 遭遇開始ボタン
	public UISprite startButtonLabel;		// 遭遇開始ボタンのラベル
	public AudioClip startBattleSE;			// 遭遇開始実行時の音

	/// <summary>
	/// Created in Start, so Update depends on Start having run first.
	/// </summary>
	private Dictionary<NetworkPlayer, RoomListItem> listItems;	// ネットワークプレイヤーIDとリストアイテムのペア

	////////////////////////////////////////////////////////////////

	// パーティ編成へ
	public void PartyBuild() {
		// Blocked while matching is ready or while the local player is declared for a team,
		// matching how Update disables the button.
		if(NetworkManager.isReady || NetworkManager.GetTeamID(Network.player) < 2) return;
		// パーティ編成メニューに切り替え
		SoundManager.DecideSE();
		StageDB.GotoScene("Party");
	}

	// チーム配置方法の選択（ホストの権限）
	public void CheckRandomTeam(UIToggle sender) {
		NetworkManager.RandomTeam(sender.value);
	}

	// 遭遇開始
	public void StartBattle() {
		// Does nothing until NetworkManager reports ready, the same condition under which Update
		// enables startButton on the host.
		if(NetworkManager.isReady) {
			// LoadBattleで阻害するとマッチング成立後にローディング画面との二重ロードになるので直接マスクを出す
			SystemMenu.ShowMask(true);
			// 効果音を再生
			SoundManager.PlaySE(startBattleSE);
			// 空の場合ここでステージをランダムに確定
			if (battleData.sceneName == StageData.Random.sceneName) {
				// A Random stage choice is resolved to a concrete scene before matching starts, so
				// battleData carries a real scene name.
				battleData.sceneName = stageDB.GetRandomStageData().sceneName;
			}
			// マッチング開始
			NetworkManager.StartMatching();
		}
	}

	// 戻る時
	public void Back() {
		// Leaving is refused while declared for a team. Otherwise an online session only
		// disconnects, and the offline path shuts networking down and returns to Title.
		if(NetworkManager.GetTeamID(Network.player) < 2) {
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("出陣要請中","バトルへの参加を表明した状態で、\nこの画面を抜けることはできません。");
		}else if(NetworkManager.isOnline) {
			// 自前でサーバー建てすると接続中はこっちを通る
			NetworkManager.Disconnect();
		}else{
			// 外部サーバーを使うプレイ時はこっち
			SoundManager.CancelSE();
			NetworkManager.Shutdown();
			StageDB.GotoScene("Title");
		}
	}

	// Awakeイベント
	private void Awake() {
		// バトルデータをリセットしておく
		if(battleData.isLoaded) {
			battleData.UnloadChar();
		}

		// ロードしたリソースを開放
		Resources.UnloadUnusedAssets();
	}

	// Startイベント
	private void Start () {
		// BGM開始
		SoundManager.StartDefaultBGM();
		// つつみこむようにあらわれます
		FadeManager.Fade(Color.clear);
		// 通知位置調整
		SystemMenu.SetNotificationBaseLine(-360);
		// ルーム名の表示
		int nameWidth = roomName.width;	// 限界幅記録
		// The width was captured before the text change so AdjustLabelWidth can fit the longer
		// name into the original width.
		roomName.text = NetworkManager.serverName + "の部屋";
		JALDADOR.Utils.AdjustLabelWidth(roomName, nameWidth);
		// リストアイテムの初期化
		listItems = new Dictionary<NetworkPlayer, RoomListItem>();
		// ゲストは設定操作不可
		if(!Network.isServer) {
			// Guests cannot change team ordering or start the battle.
			foreach(UIToggle e in teamOrderSelector) e.enabled = false;
			startButton.gameObject.SetActive(false);
		}
	}
	
	// Updateイベント
	private void Update () {
		// サーバーに未接続状態ならスキップ
		if(!NetworkManager.isOnline) return;

		// リストから離脱済みプレイヤーの項目を削除
		foreach(NetworkPlayer id in (from id in listItems.Keys where !NetworkManager.activePlayerIDs.Contains(id) select id).ToArray()) {
			// 対象プレイヤーに対応する項目を削除
			JALDADOR.Utils.DestroyNguiObject(listItems[id].gameObject);
			// Departed IDs were copied with ToArray first, because removing keys while enumerating
			// listItems.Keys would throw.
			listItems.Remove(id);
		}
		// リストに（まだなければ）新規参加者の項目を追加
		foreach(NetworkPlayer id in NetworkManager.activePlayerIDs.Where(id=>!listItems.ContainsKey(id))) {
			// リストアイテム生成、設定
			RoomListItem item = NGUITools.AddChild(listItemContainer, listItemPrefab).GetComponent<RoomListItem>();
			// A row is created once per new ID. After that, only its team state and position are
			// refreshed.
			item.Setup(id, NetworkManager.GetTeamName(id));
			listItems.Add(id, item);
		}
		// パーティー編成ボタンの無効化
		partyBuildButton.isEnabled = !NetworkManager.isReady;
		// リストアイテム参照チーム情報の更新
		int index = 0;
		// Rows are repositioned every frame, 42 units apart in dictionary enumeration order, so a
		// removed player's gap closes. For example, the third row sits at y = -84.
		foreach(KeyValuePair<NetworkPlayer,RoomListItem> e in listItems) {
			int teamID = NetworkManager.GetTeamID(e.Key);
			RoomListItem item = e.Value;
			item.SetBattlePlayerState(teamID);
			item.transform.localPosition = new Vector3(0, -42*index++);
			
			// Overrides the earlier isReady-based setting whenever the local player is declared
			// for a team.
			if(e.Key == Network.player && teamID < 2) {
				// ローカルプレイヤーがバトル出陣要請中はパーティ編成に飛べない
				partyBuildButton.isEnabled = false;
			}
		}

		// ホストなら遭遇可能かボタンの表示を更新
		if(Network.isServer) {
			// The host's start button and its label colour follow the ready state every frame.
			if(NetworkManager.isReady) {
				startButton.isEnabled = true;
				startButtonLabel.color = Color.white;
			}else{
				startButton.isEnabled = false;
				startButtonLabel.color = Color.gray;
			}
		}
	}
}

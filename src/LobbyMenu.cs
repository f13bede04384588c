/*
 * Runs the multiplayer lobby. A host list observer in NetworkManager delivers HostData arrays to
 * UpdateList, which adds, refreshes or destroys LobbyListItem rows keyed by guid and re-sorts
 * them. Each row carries a RoomData that keeps its ping result and last typed password across
 * refreshes. Connecting or hosting shows a mask over the list and calls NetworkManager with error,
 * success and disconnect callbacks; on success it stops the observer and loads the Room scene.
 * listItems is created in Start, so UpdateList must not run before it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class LobbyMenu : MonoBehaviour
{
	enum SortMethod
	{
		IsPublic = 0,
		NetStat = 1,
		RoomName = 2,
		Connections = 3,
	}

	public BattleData battleData;
	public GameObject mask;
	public GameObject password;
	public UIInput passwordInput;
	public GameObject serverSetting;
	public UIInput maxConnectionInput;
	public UIInput serverPasswordInput;
	public UIButton refreshButton;
	public UIToggle autoRefreshButton;
	public UIButton[] sortButtons;

	public UIScrollView scrollView;
	public GameObject listItemPrefab;
	public GameObject listItemFrame;

	public AudioClip hoverSE, newHostSE, connectingSE, connectSE, disconnectSE;

	SortMethod currentSortMethod = SortMethod.RoomName;
	List<LobbyListItem> listItems;

	/// <summary>
	/// One flag per SortMethod, indexed by its int value; every flag starts false, so the first
	/// click on a sort button flips it and sorts descending.
	/// </summary>
	bool[] descending = new bool[4];

	void Sort(SortMethod sortMethod, bool update)
	{
		currentSortMethod = sortMethod;

		var index = (int)sortMethod;
		// Only a button click flips the direction; a re-sort after a refresh passes false and
		// keeps it.
		if (update)
			descending[index] = !descending[index];

		var desc = descending[index];

		IEnumerable<LobbyListItem> scroller = null;

		switch (currentSortMethod)
		{
			case SortMethod.IsPublic:
				if (desc)	scroller = listItems.OrderByDescending(i => i.roomData, new PublicStateComparer());
				else		scroller = listItems.OrderBy(i => i.roomData, new PublicStateComparer());
				break;
			case SortMethod.NetStat:
				if (desc)	scroller = listItems.OrderByDescending(i => i.roomData, new NetStatComparer());
				else		scroller = listItems.OrderBy(i => i.roomData, new NetStatComparer());
				break;
			case SortMethod.RoomName:
				if (desc)	scroller = listItems.OrderByDescending(i => i.roomData, new RoomNameComparer());
				else		scroller = listItems.OrderBy(i => i.roomData, new RoomNameComparer());
				break;
			case SortMethod.Connections:
				if (desc)	scroller = listItems.OrderByDescending(i => i.roomData, new ConnectionComparer());
				else		scroller = listItems.OrderBy(i => i.roomData, new ConnectionComparer());
				break;
		}

		if (scroller != null)
		{
			int i = 0;
			// LINQ OrderBy is stable, so this outer sort moves rooms with a comment below open
			// rooms while keeping the chosen order within each group. Rows are placed 42 units
			// apart downward: the third row sits at y = -84.
			foreach (var item in scroller.OrderBy(e => e.roomData.isOpen ? 0 : 1))
				item.transform.localPosition = new Vector3(0f, -42 * i++, 0f);
		}
	}

	public void RefreshList()
	{
		refreshButton.isEnabled = false;
		// Passes 0 here and 10 for auto refresh; either way the refresh button stays disabled
		// until UpdateList runs.
		NetworkManager.StartHostListObserver(NetworkManager.LobbyMatchGameType, 0f, UpdateList);
	}

	public void AutoRefreshList()
	{
		// Any running observer is stopped before a new one is started, and manual refresh is only
		// enabled while auto refresh is off.
		NetworkManager.StopHostListObserver();

		if (autoRefreshButton.value)
		{
			refreshButton.isEnabled = false;
			NetworkManager.StartHostListObserver(NetworkManager.LobbyMatchGameType, 10f, UpdateList);
		}
		else
		{
			refreshButton.isEnabled = true;
		}
	}

	void UpdateList(HostData[] src)
	{
		refreshButton.isEnabled = true;

		// A null or empty result destroys every row and hides the hover frame.
		if (src == null || src.Length <= 0)
		{
			foreach (var item in listItems)
				JALDADOR.Utils.DestroyNguiObject(item.gameObject);

			listItems.Clear();

			listItemFrame.SetActive(false);
			scrollView.UpdateScrollbars(true);
			return;
		}

		// Rows whose guid is missing from the new result are destroyed and removed before the
		// result is merged in.
		listItems.RemoveAll(item =>
			{
				if (src.FirstOrDefault(o => o.guid == item.roomData.hostData.guid) == null)
				{
					JALDADOR.Utils.DestroyNguiObject(item.gameObject);
					return true;
				}
				return false;
			});

		// Set when a connectable host is new, or when an existing host has just become
		// connectable; it plays one sound after the loop.
		bool imcoming = false;

		foreach (var data in src)
		{
			var roomData = new RoomData { hostData = data };

			LobbyListItem item;
			item = listItems.FirstOrDefault(o => o.roomData.hostData.guid == data.guid);

			if (item == null)
			{
				if (roomData.isConnectable)
					imcoming = true;

				JALDADOR.Utils.Log("new host found: " + data.gameName);

				item = NGUITools.AddChild(scrollView.gameObject, listItemPrefab).GetComponent<LobbyListItem>();
				item.Setup(roomData);

				// Hovering the row or its button moves the shared highlight frame onto that row's
				// current position.
				EventDelegate.Set(item.eventTrigger.onHoverOver, () =>
					{
						SoundManager.PlaySE(hoverSE);
						listItemFrame.SetActive(true);
						listItemFrame.transform.localPosition = item.transform.localPosition;
					});
				EventDelegate.Set(item.eventTrigger.onHoverOut, () =>
					{
						listItemFrame.SetActive(false);
					});
				EventDelegate.Set(item.eventTriggerButton.onHoverOver, () =>
					{
						SoundManager.PlaySE(hoverSE);
						listItemFrame.SetActive(true);
						listItemFrame.transform.localPosition = item.transform.localPosition;
					});
				EventDelegate.Set(item.eventTriggerButton.onHoverOut, () =>
					{
						listItemFrame.SetActive(false);
					});

				listItems.Add(item);
			}
			else
			{
				if (!item.roomData.isConnectable && roomData.isConnectable)
					imcoming = true;

				// The row keeps its RoomData (ping result, last password) and takes the new host data.
				item.roomData.hostData = data;
				roomData = item.roomData;
				item.UpdateData(roomData);
			}

			// The click handler is set again on every refresh so it captures the row's RoomData
			// and current password flag.
			if (data.passwordProtected)
				EventDelegate.Set(item.connectButton.onClick, () => { SoundManager.PlaySE(connectingSE); AskPassword(roomData); });
			else
				EventDelegate.Set(item.connectButton.onClick, () => { SoundManager.PlaySE(connectingSE); Connect(roomData); });
		}

		// Re-applies the current sort without flipping its direction, so new rows get positions.
		Sort(currentSortMethod, false);

		scrollView.UpdateScrollbars(true);

		if (imcoming)
			SoundManager.PlaySE(newHostSE);
	}

	public void CreateServer()
	{
		JALDADOR.Utils.Log("Create Server");
		SoundManager.PlaySE(connectingSE);

		mask.SetActive(true);
		password.SetActive(false);
		serverSetting.SetActive(true);

		serverPasswordInput.value = Network.incomingPassword;
		maxConnectionInput.value = "2";
	}

	public void BeginServer()
	{
		JALDADOR.Utils.Log("Start hosting");

		mask.SetActive(true);
		password.SetActive(false);
		serverSetting.SetActive(false);

		int max;
		// Non-numeric input or a value below 2 hides the mask and shows a dialog without starting
		// the server.
		if (!int.TryParse(maxConnectionInput.value, out max))
		{
			mask.SetActive(false);

			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("不明なサーバー設定", "サーバーの最大接続数の設定が\n正しくありません。");

			return;
		}
		if (max < 2)
		{
			mask.SetActive(false);

			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("不正なサーバー設定", "サーバーの最大接続数は２人以上\nでなければなりません。");

			return;
		}

		string pass = serverPasswordInput.value;
		// max - 1 is passed, so an entered 2 becomes 1. The error callback only hides the mask,
		// success stops the observer and loads Room, and a disconnect returns to Lobby; a false
		// return only plays the disconnect sound.
		if (!NetworkManager.BeginServer(max - 1, pass, !Network.HavePublicAddress(),
			(err) =>
			{
				mask.SetActive(false);
			},
			() =>
			{
				SoundManager.PlaySE(connectSE);
				NetworkManager.StopHostListObserver();

				StageDB.GotoScene("Room");
			},
			(info) =>
			{
				SoundManager.PlaySE(disconnectSE);
				StageDB.GotoScene("Lobby");
			}
		))
			SoundManager.PlaySE(disconnectSE);
	}

	public void CancelInput()
	{
		SoundManager.CancelSE();

		mask.SetActive(false);
	}

	public void Back()
	{
		SoundManager.CancelSE();

		NetworkManager.Shutdown();
		StageDB.GotoScene("Title");
	}

	void AskPassword(RoomData roomData)
	{
		mask.SetActive(true);
		password.SetActive(true);
		serverSetting.SetActive(false);

		// Pre-fills the last password tried for this room. Submitting stores the new text on the
		// RoomData before connecting, so a retry after a failed attempt starts from it.
		passwordInput.value = roomData.lastPassword;

		passwordInput.isSelected = true;
		EventDelegate.Set(passwordInput.onSubmit,
			() =>
			{
				roomData.lastPassword = passwordInput.value;
				Connect(roomData);
			});
	}

	void Connect(RoomData roomData)
	{
		mask.SetActive(true);
		password.SetActive(false);
		serverSetting.SetActive(false);

		// An empty password is sent to rooms not marked as protected. Only a lost connection shows
		// a dialog; every disconnect returns to the Lobby scene.
		if (!NetworkManager.ConnectTo(roomData.hostData, roomData.hostData.passwordProtected ? roomData.lastPassword : "",
			(err) =>
			{
				mask.SetActive(false);
			},
			() =>
			{
				SoundManager.PlaySE(connectSE);
				NetworkManager.StopHostListObserver();

				StageDB.GotoScene("Room");
			},
			(info) =>
			{
				SoundManager.PlaySE(disconnectSE);

				if (info == NetworkDisconnection.LostConnection)
					SystemMenu.ShowDialog("接続エラー", "回線が切断されました");

				StageDB.GotoScene("Lobby");
			}
		))
			SoundManager.PlaySE(disconnectSE);
	}

	void Awake()
	{
		// Any loaded character data is released and unused assets are unloaded before the game
		// mode is set for lobby matches.
		if (battleData.isLoaded)
			battleData.UnloadChar();

		Resources.UnloadUnusedAssets();
		battleData.gameMode = BattleData.GameMode.MultiLobbyMatch;
	}

	void Start()
	{
		SoundManager.StartDefaultBGM();
		FadeManager.Fade(Color.clear);

		SystemMenu.SetNotificationBaseLine(768f);

		EventDelegate.Set(sortButtons[0].onClick, () => { Sort(SortMethod.IsPublic, true); });
		EventDelegate.Set(sortButtons[1].onClick, () => { Sort(SortMethod.NetStat, true); });
		EventDelegate.Set(sortButtons[2].onClick, () => { Sort(SortMethod.RoomName, true); });
		EventDelegate.Set(sortButtons[3].onClick, () => { Sort(SortMethod.Connections, true); });

		listItems = new List<LobbyListItem>();
		autoRefreshButton.value = true;
	}

	void OnGUI()
	{
	}

	public sealed class RoomData : IEquatable<RoomData>
	{
		public HostData hostData;
		public string lastPassword;
		/// <summary>
		/// -1 until a ping completes; it stays -1 when the host has no IP, because the ping is then
		/// never started.
		/// </summary>
		public int pingTime = -1;

		public bool hasRoom
		{
			get { return hostData.connectedPlayers < hostData.playerLimit; }
		}

		public int numRoom
		{
			get { return hostData.playerLimit - hostData.connectedPlayers; }
		}

		public bool isOpen
		{
			// A room is open only when its host comment is null or empty; isConnectable also needs
			// a free slot, such as 3 of 4 players.
			get { return string.IsNullOrEmpty(hostData.comment); }
		}

		public bool isConnectable
		{
			get { return hasRoom && isOpen; }
		}

		public IEnumerator PingReciever(Action<RoomData> callback = null)
		{
			if (hostData.ip != null && hostData.ip.Length > 0)
			{
				JALDADOR.Utils.Log("Ping to " + hostData.ip[0]);

				var ping = new Ping(hostData.ip[0]);
				// Polls once per frame until the ping finishes, then stores the time and notifies
				// the row.
				while (!ping.isDone)
					yield return null;

				pingTime = ping.time;
				if (callback != null)
					callback(this);
			}
		}

		/// <summary>
		/// Equality and hash code use only the host guid, so two RoomData built from different
		/// HostData for the same host are equal.
		/// </summary>
		public bool Equals(RoomData other)
		{
			if (ReferenceEquals(other, null))
				return false;
			if (ReferenceEquals(other, this))
				return true;
			return hostData.guid == other.hostData.guid;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, null))
				return false;
			if (ReferenceEquals(obj, this))
				return true;
			var other = obj as RoomData;
			if (other == null)
				return false;
			return hostData.guid == other.hostData.guid;
		}

		public override int GetHashCode()
		{
			return hostData.guid.GetHashCode();
		}
	}

	class PublicStateComparer : IComparer<RoomData>
	{
		public int Compare(RoomData a, RoomData b)
		{
			// Rooms without a password come first, with ties ordered by room name.
			if (!a.hostData.passwordProtected && b.hostData.passwordProtected)
				return -1;
			if (a.hostData.passwordProtected && !b.hostData.passwordProtected)
				return 1;
			return string.Compare(a.hostData.gameName, b.hostData.gameName);
		}
	}

	class NetStatComparer : IComparer<RoomData>
	{
		public int Compare(RoomData a, RoomData b)
		{
			if (a.pingTime == b.pingTime)
				return string.Compare(a.hostData.gameName, b.hostData.gameName);
			// The larger ping time compares as smaller, so ascending order puts the slowest room
			// first and rooms still at -1 last; equal times fall back to the room name.
			return b.pingTime - a.pingTime;
		}
	}

	class RoomNameComparer : IComparer<RoomData>
	{
		public int Compare(RoomData a, RoomData b)
		{
			return string.Compare(a.hostData.gameName, b.hostData.gameName);
		}
	}

	class ConnectionComparer : IComparer<RoomData>
	{
		public int Compare(RoomData a, RoomData b)
		{
			// Orders by player limit only, so a limit of 2 comes before a limit of 4 whatever the
			// connected counts.
			return a.hostData.playerLimit - b.hostData.playerLimit;
		}
	}
}

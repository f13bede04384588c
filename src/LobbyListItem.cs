/*
 * Shows one lobby room as a list row. UpdateData maps the host fields onto the labels, lock icon
 * and connect button, and Setup also starts a ping whose result lights up to three signal bars.
 */
using UnityEngine;

public class LobbyListItem : MonoBehaviour
{
	static readonly Color DisabledNetStatColor = JALDADOR.Utils.ColorRGB(16, 16, 16);

	public GameObject locked;
	public UISprite[] netStat;
	public GameObject netStatUnknown;
	public UILabel roomName;
	public UILabel roomConn;
	public UIButton connectButton;
	public UISprite connectButtonLabel;
	public UIEventTrigger eventTrigger;
	public UIEventTrigger eventTriggerButton;

	public LobbyMenu.RoomData roomData { get; private set; }

	public void Setup(LobbyMenu.RoomData roomData)
	{
		UpdateData(roomData);

		// All three bars start dimmed until the ping reports; netStat must hold at least three
		// sprites.
		for (int i = 0; i < 3; i++)
			netStat[i].color = DisabledNetStatColor;

		StartCoroutine(roomData.PingReciever(PingUpdate));
	}

	public void UpdateData(LobbyMenu.RoomData newData)
	{
		roomData = newData;

		locked.SetActive(newData.hostData.passwordProtected);
		roomName.text = newData.hostData.gameName;
		roomConn.text = string.Format("{0}/{1}", newData.hostData.connectedPlayers, newData.hostData.playerLimit);
		// A full room keeps its button but disables it; a room with a comment hides the button
		// entirely.
		connectButton.isEnabled = newData.hasRoom;
		connectButton.gameObject.SetActive(newData.isOpen);
		connectButtonLabel.color = newData.hasRoom ? Color.white : Color.gray;
	}

	void PingUpdate(LobbyMenu.RoomData sender)
	{
		int pingLevel = NetworkManager.GetNetStatLevel(sender.pingTime);
		Color pingColor = Color.green;
		// Level 2 is yellow, 1 is red and any other level is green. Bars below the level are lit:
		// level 2 lights bars 0 and 1 and dims bar 2, while level 0 lights none and shows the
		// unknown icon.
		if (pingLevel == 2)
			pingColor = Color.yellow;
		else if (pingLevel == 1)
			pingColor = Color.red;

		for (int i = 0; i < 3; ++i)
		{
			if (i < pingLevel)
				netStat[i].color = pingColor;
			else
				netStat[i].color = DisabledNetStatColor;
		}

		netStatUnknown.SetActive(pingLevel == 0);
	}
}

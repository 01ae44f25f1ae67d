// Stand-in for Photon PUN classic's PhotonNetwork: one client in this process and no server. Connecting,
// creating, joining (by name or at random) and leaving rooms, room and player custom properties and
// RaiseEvent work on an in-process list of rooms; no other player ever joins. Each answer comes as the
// PUN callback on every active PunBehaviour (events through OnEventCall) in a later frame, from the Update
// of a hidden handler object, and waits while isMessageQueueRunning is false, as PUN's message queue does.
// Rooms are kept apart by the game version given to ConnectUsingSettings. PHOTON_REFUSE_CONNECTION=1 makes
// every connect fail with OnFailedToConnectToPhoton. Each network action logs one "Photon: ..." line.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Object = UnityEngine.Object;

public static class PhotonNetwork
{
	public delegate void EventCallback(byte eventCode, object content, int senderId);
	public static EventCallback OnEventCall;
	static PhotonNetwork() { Engine.Resetting += () => OnEventCall = null; }

	public static bool automaticallySyncScene;
	public static AuthenticationValues AuthValues;
	public static float BackgroundTimeout = 60f;
	public static int MaxResendsBeforeDisconnect = 5;
	public static bool isMessageQueueRunning = true;

	enum State { Disconnected, Connecting, OnMaster, Joining, InRoom, Leaving }

	struct Pending
	{
		public int frame;
		public Action action;
	}

	static State state;
	static string appVersion = "";
	static Room current;
	static readonly PhotonPlayer localPlayer = new PhotonPlayer();
	static readonly List<Room> rooms = new List<Room>();
	static readonly List<Pending> pending = new List<Pending>();
	static PhotonHandler handler;

	// ---- what the game reads ----

	public static PhotonPlayer player { get { return localPlayer; } }
	public static string playerName { get { return localPlayer.NickName; } set { localPlayer.NickName = value ?? ""; } }
	public static bool connected { get { Check(); return state != State.Disconnected && state != State.Connecting; } }
	public static bool connecting { get { Check(); return state == State.Connecting; } }
	public static bool connectedAndReady { get { Check(); return state == State.OnMaster || state == State.InRoom; } }
	public static bool inRoom { get { Check(); return state == State.InRoom; } }
	public static Room room { get { return inRoom ? current : null; } }
	public static bool isMasterClient { get { return inRoom && current.master == localPlayer; } }
	public static PhotonPlayer[] playerList { get { return inRoom ? current.players.ToArray() : new PhotonPlayer[0]; } }
	public static PhotonPlayer[] otherPlayers { get { return inRoom ? current.players.Where(p => p != localPlayer).ToArray() : new PhotonPlayer[0]; } }

	/// <summary>The server's clock in seconds: a millisecond count that wraps at 2^32, here the simulated time.</summary>
	public static double time { get { return (uint)(Time.unscaledTime * 1000.0) / 1000.0; } }

	// ---- operations ----

	public static bool ConnectUsingSettings(string gameVersion)
	{
		Check();
		if (state != State.Disconnected)
		{
			Debug.LogWarning("Photon: ConnectUsingSettings failed: already connected or connecting");
			return false;
		}
		appVersion = gameVersion ?? "";
		state = State.Connecting;
		Later(() =>
		{
			if (Environment.GetEnvironmentVariable("PHOTON_REFUSE_CONNECTION") == "1")
			{
				state = State.Disconnected;
				Debug.Log("Photon: connection refused (PHOTON_REFUSE_CONNECTION=1)");
				Callback(b => b.OnFailedToConnectToPhoton(DisconnectCause.ExceptionOnConnect));
				return;
			}
			state = State.OnMaster;
			Debug.Log("Photon: connected to the master server, game version " + appVersion);
			Callback(b => b.OnConnectedToPhoton());
			if (state == State.OnMaster) Callback(b => b.OnConnectedToMaster());
		});
		return true;
	}

	public static void Disconnect()
	{
		Check();
		if (state == State.Disconnected) return;
		bool hadRoom = state == State.InRoom || state == State.Leaving;
		if (current != null) LeaveCurrent();
		state = State.Disconnected;
		pending.Clear();
		Debug.Log("Photon: disconnected");
		Later(() =>
		{
			if (hadRoom) Callback(b => b.OnLeftRoom());
			Callback(b => b.OnDisconnectedFromPhoton());
		});
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!OnMaster("CreateRoom")) return false;
		string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
		var created = new Room(name, appVersion, roomOptions ?? new RoomOptions());
		state = State.Joining;
		Later(() =>
		{
			if (Find(name) != null)
			{
				state = State.OnMaster;
				Debug.Log("Photon: create room " + name + " failed: a room of that name exists");
				return;
			}
			rooms.Add(created);
			Enter(created);
			Debug.Log("Photon: created room " + name);
			Callback(b => b.OnCreatedRoom());
			if (current == created) Callback(b => b.OnJoinedRoom());
		});
		return true;
	}

	public static bool JoinRoom(string roomName)
	{
		if (!OnMaster("JoinRoom")) return false;
		state = State.Joining;
		Later(() =>
		{
			Room found = Find(roomName);
			object[] error = found == null ? new object[] { (short)32758, "Game does not exist" }
				: !found.IsOpen ? new object[] { (short)32764, "Game closed" }
				: Full(found) ? new object[] { (short)32765, "Game full" }
				: null;
			if (error != null)
			{
				state = State.OnMaster;
				Debug.Log("Photon: join room " + roomName + " failed: " + error[1]);
				Callback(b => b.OnPhotonJoinRoomFailed(error));
				return;
			}
			Enter(found);
			Debug.Log("Photon: joined room " + roomName);
			Callback(b => b.OnJoinedRoom());
		});
		return true;
	}

	public static bool JoinRandomRoom()
	{
		if (!OnMaster("JoinRandomRoom")) return false;
		state = State.Joining;
		Later(() =>
		{
			Room found = rooms.FirstOrDefault(r => r.appVersion == appVersion && r.IsOpen && r.IsVisible && !Full(r));
			if (found == null)
			{
				state = State.OnMaster;
				Debug.Log("Photon: join random room failed: no open room");
				object[] error = { (short)32760, "No match found" };
				Callback(b => b.OnPhotonRandomJoinFailed(error));
				return;
			}
			Enter(found);
			Debug.Log("Photon: joined random room " + found.Name);
			Callback(b => b.OnJoinedRoom());
		});
		return true;
	}

	/// <summary>Leaves the room (it disappears when empty): OnLeftRoom, then back on the master server, OnConnectedToMaster.</summary>
	public static bool LeaveRoom()
	{
		Check();
		if (state != State.InRoom)
		{
			Debug.LogWarning("Photon: LeaveRoom failed: not in a room");
			return false;
		}
		string name = current.Name;
		LeaveCurrent();
		state = State.Leaving;
		Debug.Log("Photon: left room " + name);
		Later(() =>
		{
			Callback(b => b.OnLeftRoom());
			Later(() =>
			{
				if (state != State.Leaving) return;
				state = State.OnMaster;
				Callback(b => b.OnConnectedToMaster());
			});
		});
		return true;
	}

	/// <summary>Sends an event to the room: Others reaches nobody (no other player), All reaches this client through OnEventCall.</summary>
	public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
	{
		Check();
		if (state != State.InRoom)
		{
			Debug.LogWarning("Photon: RaiseEvent " + eventCode + " failed: not in a room");
			return false;
		}
		options = options ?? RaiseEventOptions.Default;
		Room target = current;
		int sender = localPlayer.actorNumber;
		Debug.Log("Photon: raised event " + eventCode + " to " + options.Receivers + " in room " + target.Name);
		if (options.Receivers == ReceiverGroup.All)
			Later(() =>
			{
				if (current != target || OnEventCall == null) return;
				foreach (EventCallback call in OnEventCall.GetInvocationList())
				{
					try { call(eventCode, eventContent, sender); }
					catch (Exception e) { Debug.LogException(e); }
				}
			});
		return true;
	}

	/// <summary>The master client removes another player from the room; only this client is ever here.</summary>
	public static bool CloseConnection(PhotonPlayer kickPlayer)
	{
		if (!isMasterClient || kickPlayer == localPlayer || !current.players.Contains(kickPlayer))
		{
			Debug.LogWarning("Photon: CloseConnection failed: not the master client or no such other player");
			return false;
		}
		Room target = current;
		target.players.Remove(kickPlayer);
		Debug.Log("Photon: closed the connection of " + kickPlayer.NickName);
		Later(() => { if (current == target) Callback(b => b.OnPhotonPlayerDisconnected(kickPlayer)); });
		return true;
	}

	// ---- room properties (Room.SetCustomProperties) ----

	internal static void SetRoomProperties(Room target, Hashtable propertiesToSet)
	{
		Check();
		if (propertiesToSet == null) return;
		if (state != State.InRoom || target != current)
		{
			Debug.LogWarning("Photon: properties of room " + target.Name + " not set: not in that room");
			return;
		}
		target.CustomProperties.Merge(propertiesToSet);
		Hashtable changed = propertiesToSet.Copy();
		Debug.Log("Photon: room " + target.Name + " properties set: " + changed.KeyList());
		Later(() => { if (current == target) Callback(b => b.OnPhotonCustomRoomPropertiesChanged(changed)); });
	}

	// ---- the room list ----

	static Room Find(string name)
	{
		return rooms.FirstOrDefault(r => r.Name == name && r.appVersion == appVersion);
	}

	static bool Full(Room r)
	{
		return r.maxPlayers > 0 && r.players.Count >= r.maxPlayers;
	}

	static bool OnMaster(string operation)
	{
		Check();
		if (state == State.OnMaster) return true;
		Debug.LogError("Photon: " + operation + " failed: not connected to the master server and ready");
		return false;
	}

	static void Enter(Room r)
	{
		r.players.Add(localPlayer);
		localPlayer.actorNumber = ++r.lastActorNumber;
		if (r.master == null) r.master = localPlayer;
		current = r;
		state = State.InRoom;
	}

	static void LeaveCurrent()
	{
		current.players.Remove(localPlayer);
		if (current.master == localPlayer) current.master = current.players.FirstOrDefault();
		if (current.players.Count == 0) rooms.Remove(current);
		localPlayer.actorNumber = -1;
		current = null;
	}

	// ---- the message queue ----

	/// <summary>A fresh start of the player (Engine.Reset forgets the handler object) starts this client afresh: disconnected, no rooms.</summary>
	static void Check()
	{
		if (ReferenceEquals(handler, null) || (handler && Engine.roots.Contains(handler.gameObject))) return;
		handler = null;
		state = State.Disconnected;
		current = null;
		localPlayer.actorNumber = -1;
		rooms.Clear();
		pending.Clear();
		isMessageQueueRunning = true;
	}

	static void Later(Action action)
	{
		if (!handler)
		{
			var go = new GameObject("PhotonHandler");
			Object.DontDestroyOnLoad(go);
			handler = go.AddComponent<PhotonHandler>();
		}
		pending.Add(new Pending { frame = Time.frameCount, action = action });
	}

	/// <summary>Runs the answers queued in earlier frames, while the message queue runs.</summary>
	internal static void Dispatch()
	{
		while (isMessageQueueRunning && pending.Count > 0 && pending[0].frame < Time.frameCount)
		{
			Action action = pending[0].action;
			pending.RemoveAt(0);
			action();
		}
	}

	static void Callback(Action<Photon.PunBehaviour> call)
	{
		foreach (var b in Object.FindObjectsOfType<Photon.PunBehaviour>())
		{
			if (!b) continue;
			try { call(b); }
			catch (Exception e) { Debug.LogException(e); }
		}
	}
}

/// <summary>The hidden object whose Update hands PhotonNetwork's queued answers to the game on the main loop.</summary>
sealed class PhotonHandler : MonoBehaviour
{
	void Update()
	{
		PhotonNetwork.Dispatch();
	}
}

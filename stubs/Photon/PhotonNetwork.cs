// Stand-in for Photon PUN classic's PhotonNetwork, with no server: rooms (kept apart by game version), their
// properties and RaiseEvent with its room cache are operations in a journal (Journal.cs) that every client replays
// in order. Alone this process is the one client; host processes with the same PHOTON_SHARED_FOLDER share the rooms
// (PhotonNetwork.time is then the wall clock). Answers come as PUN callbacks (events through OnEventCall) in a later
// frame, held while isMessageQueueRunning is false. PHOTON_REFUSE_CONNECTION=1 makes connecting fail.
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
	static readonly PhotonPlayer localPlayer = new PhotonPlayer { client = Guid.NewGuid().ToString("N") };
	static readonly List<Room> rooms = new List<Room>();
	static readonly List<Pending> pending = new List<Pending>();
	static readonly Journal journal = new Journal();
	static PhotonHandler handler;

	// ---- what the game reads ----

	public static PhotonPlayer player { get { return localPlayer; } }
	public static string playerName { get { return localPlayer.NickName; } set { localPlayer.NickName = value; } }
	public static bool connected { get { Check(); return state != State.Disconnected && state != State.Connecting; } }
	public static bool connecting { get { Check(); return state == State.Connecting; } }
	public static bool connectedAndReady { get { Check(); return state == State.OnMaster || state == State.InRoom; } }
	public static bool inRoom { get { Check(); return state == State.InRoom; } }
	/// <summary>The room this client is in; after Disconnect still the one it was in, until the disconnect is done, as in PUN.</summary>
	public static Room room { get { Check(); return current; } }
	public static bool isMasterClient { get { return inRoom && current.master == localPlayer; } }
	public static PhotonPlayer[] playerList { get { return inRoom ? current.players.ToArray() : new PhotonPlayer[0]; } }
	public static PhotonPlayer[] otherPlayers { get { return inRoom ? current.players.Where(p => p != localPlayer).ToArray() : new PhotonPlayer[0]; } }

	/// <summary>The server's clock in seconds: a millisecond count that wraps at 2^32; the simulated time when alone,
	/// the wall clock when processes share rooms, so that all of them read the same.</summary>
	public static double time
	{
		get { return (journal.Shared ? (uint)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() : (uint)(Time.unscaledTime * 1000.0)) / 1000.0; }
	}

	// ---- operations ----

	public static bool ConnectUsingSettings(string gameVersion)
	{
		Check();
		if (state != State.Disconnected)
		{
			Debug.LogWarning("Photon: ConnectUsingSettings failed: already connected or connecting");
			return false;
		}
		appVersion = gameVersion;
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

	/// <summary>Leaves the room (or the join under way); a later connection is another client, as with a server.</summary>
	public static void Disconnect()
	{
		Check();
		if (state == State.Disconnected) return;
		bool hadRoom = state == State.InRoom || state == State.Leaving;
		if (state == State.InRoom || state == State.Joining) journal.Append(Mine("leave"));
		Room was = rooms.FirstOrDefault(r => r.players.Contains(localPlayer));
		if (was != null)
		{
			// the room holds the leaving player under its old id until its leave is replayed; this client is new
			var left = new PhotonPlayer { client = localPlayer.client, NickName = localPlayer.NickName, actorNumber = localPlayer.actorNumber };
			was.players[was.players.IndexOf(localPlayer)] = left;
			if (was.master == localPlayer) was.master = left;
		}
		localPlayer.actorNumber = -1;
		localPlayer.client = Guid.NewGuid().ToString("N");
		state = State.Disconnected;
		pending.Clear();
		Debug.Log("Photon: disconnected");
		Later(() =>
		{
			current = null;
			if (hadRoom) Callback(b => b.OnLeftRoom());
			Callback(b => b.OnDisconnectedFromPhoton());
		});
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!OnMaster("CreateRoom")) return false;
		Operation create = Request("create");
		create.room = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
		create.max = roomOptions.MaxPlayers;
		create.open = roomOptions.IsOpen;
		create.visible = roomOptions.IsVisible;
		create.props = Journal.Encode(roomOptions.CustomRoomProperties);
		journal.Append(create);
		return true;
	}

	public static bool JoinRoom(string roomName)
	{
		if (!OnMaster("JoinRoom")) return false;
		Operation join = Request("join");
		join.room = roomName;
		journal.Append(join);
		return true;
	}

	public static bool JoinRandomRoom()
	{
		if (!OnMaster("JoinRandomRoom")) return false;
		journal.Append(Request("random"));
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
		journal.Append(Mine("leave"));
		current = null;
		localPlayer.actorNumber = -1;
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

	/// <summary>Sends an event to the room (All: this client too, Others: the rest); AddToRoomCacheGlobal keeps it for those who join later.</summary>
	public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
	{
		Check();
		if (state != State.InRoom)
		{
			Debug.LogWarning("Photon: RaiseEvent " + eventCode + " failed: not in a room");
			return false;
		}
		Operation raise = Mine("event");
		raise.code = eventCode;
		raise.content = Journal.Encode(eventContent);
		raise.others = options.Receivers == ReceiverGroup.Others;
		raise.cache = options.CachingOption == EventCaching.AddToRoomCacheGlobal;
		journal.Append(raise);
		Debug.Log("Photon: raised event " + eventCode + " to " + options.Receivers + " in room " + current.Name);
		return true;
	}

	/// <summary>The master client removes another player from the room: that client leaves it.</summary>
	public static bool CloseConnection(PhotonPlayer kickPlayer)
	{
		if (!isMasterClient || kickPlayer == localPlayer || !current.players.Contains(kickPlayer))
		{
			Debug.LogWarning("Photon: CloseConnection failed: not the master client or no such other player");
			return false;
		}
		Operation kick = Mine("kick");
		kick.actor = kickPlayer.actorNumber;
		journal.Append(kick);
		Debug.Log("Photon: closed the connection of " + kickPlayer.NickName);
		return true;
	}

	// ---- room and player properties (Room.SetCustomProperties, IsOpen, IsVisible, PhotonPlayer.SetCustomProperties) ----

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
		Operation set = Mine("props");
		set.props = Journal.Encode(propertiesToSet);
		journal.Append(set);
		Debug.Log("Photon: room " + target.Name + " properties set: " + propertiesToSet.KeyList());
	}

	/// <summary>IsOpen ("open") or IsVisible ("visible") of this client's room, set for every client.</summary>
	internal static void SetRoomFlag(Room target, string flag)
	{
		if (state != State.InRoom || target != current) return;
		Operation set = Mine(flag);
		set.open = target.open;
		set.visible = target.visible;
		journal.Append(set);
	}

	/// <summary>The local player's properties reach the others in its room; outside a room they go with the next join.</summary>
	internal static void SetPlayerProperties(PhotonPlayer target, Hashtable propertiesToSet)
	{
		if (target != localPlayer || state != State.InRoom) return;
		Operation set = Mine("player");
		set.player = Journal.Encode(propertiesToSet);
		journal.Append(set);
	}

	// ---- the journal ----

	/// <summary>A create or join of this client, which is joining from now; it carries what the others see of its player.</summary>
	static Operation Request(string kind)
	{
		state = State.Joining;
		Operation request = Mine(kind);
		request.version = appVersion;
		request.nick = localPlayer.NickName;
		request.user = localPlayer.UserId;
		request.player = Journal.Encode(localPlayer.customProperties);
		return request;
	}

	static Operation Mine(string kind)
	{
		return new Operation { op = kind, client = localPlayer.client };
	}

	/// <summary>Applies an operation to the rooms and answers this client for what concerns it.</summary>
	static void Replay(Operation op)
	{
		bool mine = op.client == localPlayer.client;
		Room room = rooms.FirstOrDefault(r => r.players.Any(p => p.client == op.client));
		PhotonPlayer sender = room == null ? null : room.players.First(p => p.client == op.client);
		switch (op.op)
		{
			case "create":
				if (Find(op.room, op.version) != null)
				{
					if (mine) Failed("create room " + op.room + " failed: a room of that name exists", null);
					return;
				}
				var created = new Room(op.room, op.version, op.max, op.open, op.visible, Journal.Decode(op.props));
				rooms.Add(created);
				Enter(created, op, mine);
				if (!mine) return;
				Debug.Log("Photon: created room " + created.Name);
				Callback(b => b.OnCreatedRoom());
				if (In(created)) Callback(b => b.OnJoinedRoom());
				return;
			case "join":
				Room found = Find(op.room, op.version);
				object[] error = found == null ? new object[] { (short)32758, "Game does not exist" }
					: !found.IsOpen ? new object[] { (short)32764, "Game closed" }
					: Full(found) ? new object[] { (short)32765, "Game full" }
					: null;
				if (error != null)
				{
					if (mine) Failed("join room " + op.room + " failed: " + error[1], b => b.OnPhotonJoinRoomFailed(error));
					return;
				}
				Joined(found, op, mine, "joined room " + found.Name);
				return;
			case "random":
				Room open = rooms.FirstOrDefault(r => r.appVersion == op.version && r.IsOpen && r.IsVisible && !Full(r));
				if (open == null)
				{
					object[] none = { (short)32760, "No match found" };
					if (mine) Failed("join random room failed: no open room", b => b.OnPhotonRandomJoinFailed(none));
					return;
				}
				Joined(open, op, mine, "joined random room " + open.Name);
				return;
		}
		if (room == null) return;
		switch (op.op)
		{
			case "leave":
				room.players.Remove(sender);
				if (room.master == sender) room.master = room.players.FirstOrDefault();
				if (room.players.Count == 0) rooms.Remove(room);
				if (In(room) && !mine) Callback(b => b.OnPhotonPlayerDisconnected(sender));
				break;
			case "props":
				Hashtable changed = Journal.Decode(op.props);
				room.CustomProperties.Merge(changed);
				if (In(room)) Callback(b => b.OnPhotonCustomRoomPropertiesChanged(changed));
				break;
			case "open":
				room.open = op.open;
				break;
			case "visible":
				room.visible = op.visible;
				break;
			case "player":
				if (!mine) sender.customProperties.Merge(Journal.Decode(op.player));
				break;
			case "event":
				op.actor = sender.actorNumber;
				if (op.cache) room.cache.Add(op);
				Deliver(room, op);
				break;
			case "kick":
				if (In(room) && localPlayer.actorNumber == op.actor) LeaveRoom();
				break;
		}
	}

	static void Failed(string message, Action<Photon.PunBehaviour> call)
	{
		state = State.OnMaster;
		Debug.Log("Photon: " + message);
		if (call != null) Callback(call);
	}

	/// <summary>A player enters a room; the one who joined hears OnJoinedRoom, then the room's cached events.</summary>
	static void Joined(Room r, Operation op, bool mine, string message)
	{
		var cached = r.cache.ToList();
		Enter(r, op, mine);
		if (!mine) return;
		Debug.Log("Photon: " + message);
		Callback(b => b.OnJoinedRoom());
		foreach (Operation e in cached) Deliver(r, e);
	}

	static void Enter(Room r, Operation op, bool mine)
	{
		PhotonPlayer entering = mine ? localPlayer : new PhotonPlayer { client = op.client, NickName = op.nick, UserId = op.user };
		if (!mine) entering.customProperties.Merge(Journal.Decode(op.player));
		r.players.Add(entering);
		entering.actorNumber = ++r.lastActorNumber;
		if (r.master == null) r.master = entering;
		if (mine)
		{
			current = r;
			state = State.InRoom;
		}
		else if (In(r)) Callback(b => b.OnPhotonPlayerConnected(entering));
	}

	static void Deliver(Room r, Operation e)
	{
		if (!In(r) || OnEventCall == null || (e.others && e.client == localPlayer.client)) return;
		object content = Journal.Decode(e.content);
		foreach (EventCallback call in OnEventCall.GetInvocationList())
		{
			try { call((byte)e.code, content, e.actor); }
			catch (Exception ex) { Debug.LogException(ex); }
		}
	}

	// ---- the room list ----

	static bool In(Room r)
	{
		return state == State.InRoom && current == r;
	}

	static Room Find(string name, string version)
	{
		return rooms.FirstOrDefault(r => r.Name == name && r.appVersion == version);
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

	// ---- the message queue ----

	/// <summary>A fresh start of the player (Engine.Reset forgets the handler object), or another shared folder,
	/// starts this client afresh: disconnected, the rooms read again from the journal.</summary>
	static void Check()
	{
		string folder = Environment.GetEnvironmentVariable("PHOTON_SHARED_FOLDER");
		if (folder == journal.folder && (ReferenceEquals(handler, null) || (handler && Engine.roots.Contains(handler.gameObject)))) return;
		handler = null;
		state = State.Disconnected;
		current = null;
		localPlayer.actorNumber = -1;
		localPlayer.client = Guid.NewGuid().ToString("N");
		rooms.Clear();
		pending.Clear();
		journal.Reset(folder);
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

	/// <summary>Runs the answers queued in earlier frames, then replays the journal, while the message queue runs.</summary>
	internal static void Dispatch()
	{
		while (isMessageQueueRunning && pending.Count > 0 && pending[0].frame < Time.frameCount)
		{
			Action action = pending[0].action;
			pending.RemoveAt(0);
			action();
		}
		journal.Read();
		Operation op;
		while (isMessageQueueRunning && (op = journal.Next()) != null) Replay(op);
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

// Stand-in for Photon PUN classic's room and player types (Room, PhotonPlayer, RoomOptions, TypedLobby,
// RaiseEventOptions, ReceiverGroup, EventCaching, DisconnectCause, AuthenticationValues). A Room is this
// client's copy of that room as PhotonNetwork builds it from the journal; PhotonNetwork keeps the list of them.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

public class Room
{
	internal readonly string appVersion;
	internal readonly int maxPlayers;
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal PhotonPlayer master;
	internal int lastActorNumber;
	internal readonly List<Operation> cache = new List<Operation>();
	readonly Hashtable properties = new Hashtable();
	internal bool open, visible;

	internal Room(string name, string appVersion, int maxPlayers, bool open, bool visible, Hashtable customRoomProperties)
	{
		Name = name;
		this.appVersion = appVersion;
		this.maxPlayers = maxPlayers;
		this.open = open;
		this.visible = visible;
		properties.Merge(customRoomProperties);
	}

	public string Name { get; private set; }

	public bool IsOpen
	{
		get { return open; }
		set { if (open != value) { open = value; Debug.Log("Photon: room " + Name + (value ? " opened" : " closed")); PhotonNetwork.SetRoomFlag(this, "open"); } }
	}

	public bool IsVisible
	{
		get { return visible; }
		set { if (visible != value) { visible = value; Debug.Log("Photon: room " + Name + (value ? " made visible" : " hidden")); PhotonNetwork.SetRoomFlag(this, "visible"); } }
	}

	public Hashtable CustomProperties { get { return properties; } }
	public Hashtable customProperties { get { return properties; } }

	/// <summary>Merges the given properties (a null value removes its key); every client in the room, this one too, hears OnPhotonCustomRoomPropertiesChanged.</summary>
	public void SetCustomProperties(Hashtable propertiesToSet) { PhotonNetwork.SetRoomProperties(this, propertiesToSet); }
}

public class PhotonPlayer
{
	internal int actorNumber = -1;
	internal string client;
	readonly Hashtable properties = new Hashtable();

	public string NickName { get; set; } = "";
	public string name { get { return NickName; } }
	public string UserId { get; set; }
	public Hashtable customProperties { get { return properties; } }

	/// <summary>Merges the given properties into this player's (a null value removes its key); the others in the room see them.</summary>
	public void SetCustomProperties(Hashtable propertiesToSet)
	{
		if (propertiesToSet == null) return;
		properties.Merge(propertiesToSet);
		Debug.Log("Photon: player " + NickName + " properties set: " + propertiesToSet.KeyList());
		PhotonNetwork.SetPlayerProperties(this, propertiesToSet);
	}
}

public class RoomOptions
{
	public byte MaxPlayers;
	public int PlayerTtl;
	public int EmptyRoomTtl;
	public bool IsOpen = true;
	public bool IsVisible = true;
	public bool PublishUserId;
	public Hashtable CustomRoomProperties;
}

public class TypedLobby
{
}

public enum DisconnectCause
{
	ExceptionOnConnect
}

public enum ReceiverGroup
{
	Others,
	All
}

public enum EventCaching
{
	DoNotCache,
	AddToRoomCacheGlobal
}

public class RaiseEventOptions
{
	public static readonly RaiseEventOptions Default = new RaiseEventOptions();
	public EventCaching CachingOption;
	public ReceiverGroup Receivers;
}

public class AuthenticationValues
{
	public string UserId { get; set; }
}

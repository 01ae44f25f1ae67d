// Part of the Photon stand-in (not a Photon API): the journal of room operations that PhotonNetwork replays in
// order, so that every client decides each join, property change and event the same way. Without a shared folder
// it is a list in this process; with PHOTON_SHARED_FOLDER set, it is the file photon-journal.txt in that folder,
// one JSON line an operation, which every host process started with the same setting appends to (under an
// exclusive lock) and reads. Property and event values travel as a type letter and text: s, i, d, b, n (null).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using ExitGames.Client.Photon;
using UnityEngine;

/// <summary>One operation of a client: create, join, random, leave, props, open, visible, player, event or kick.</summary>
sealed class Operation
{
	public string op, client, room, version, nick, user, content;
	public int max, code, actor;
	public bool open, visible, cache, others;
	public Dictionary<string, string> props, player;
}

sealed class Journal
{
	static readonly JsonSerializerOptions Format = new JsonSerializerOptions { IncludeFields = true };

	/// <summary>The folder setting this journal was started with (null: this process alone).</summary>
	internal string folder;
	string file;
	long read;
	int replayed;
	readonly List<KeyValuePair<int, Operation>> seen = new List<KeyValuePair<int, Operation>>();

	internal void Reset(string sharedFolder)
	{
		folder = sharedFolder;
		file = null;
		if (!string.IsNullOrEmpty(folder))
		{
			Directory.CreateDirectory(folder);
			file = Path.Combine(folder, "photon-journal.txt");
		}
		read = 0;
		replayed = 0;
		seen.Clear();
	}

	internal bool Shared { get { return file != null; } }

	internal void Append(Operation operation)
	{
		string line = JsonSerializer.Serialize(operation, Format);
		if (file == null)
		{
			seen.Add(new KeyValuePair<int, Operation>(Time.frameCount, JsonSerializer.Deserialize<Operation>(line, Format)));
			return;
		}
		byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
		for (int tries = 0; ; tries++)
		{
			try
			{
				using (var stream = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.None)) stream.Write(bytes, 0, bytes.Length);
				return;
			}
			catch (IOException) when (tries < 2000) { Thread.Sleep(1); }
		}
	}

	/// <summary>Takes in the whole lines that other processes (and this one) have appended to the file since the last read.</summary>
	internal void Read()
	{
		if (file == null || !File.Exists(file)) return;
		byte[] bytes;
		try
		{
			using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				stream.Position = read;
				bytes = new byte[stream.Length - read];
				stream.ReadExactly(bytes);
			}
		}
		catch (IOException) { return; }  // a writer holds the file: the next frame reads it
		int end = Array.LastIndexOf(bytes, (byte)'\n') + 1;
		read += end;
		foreach (string line in Encoding.UTF8.GetString(bytes, 0, end).Split('\n', StringSplitOptions.RemoveEmptyEntries))
			seen.Add(new KeyValuePair<int, Operation>(Time.frameCount, JsonSerializer.Deserialize<Operation>(line, Format)));
	}

	/// <summary>The next operation to replay, if it came in an earlier frame (an answer comes in a later frame, as from a server).</summary>
	internal Operation Next()
	{
		if (replayed == seen.Count || seen[replayed].Key >= Time.frameCount) return null;
		return seen[replayed++].Value;
	}

	internal static string Encode(object value)
	{
		switch (value)
		{
			case null: return "n";
			case string text: return "s" + text;
			case int number: return "i" + number.ToString(CultureInfo.InvariantCulture);
			case double number: return "d" + number.ToString("R", CultureInfo.InvariantCulture);
			case bool flag: return flag ? "b1" : "b0";
			default: throw new NotSupportedException("Photon stand-in: no journal form for a " + value.GetType().Name);
		}
	}

	internal static object Decode(string text)
	{
		string rest = text.Substring(1);
		switch (text[0])
		{
			case 's': return rest;
			case 'i': return int.Parse(rest, CultureInfo.InvariantCulture);
			case 'd': return double.Parse(rest, CultureInfo.InvariantCulture);
			case 'b': return rest == "1";
			default: return null;
		}
	}

	internal static Dictionary<string, string> Encode(Hashtable table)
	{
		return table == null ? null : ((Dictionary<object, object>)table).ToDictionary(pair => pair.Key.ToString(), pair => Encode(pair.Value));
	}

	internal static Hashtable Decode(Dictionary<string, string> entries)
	{
		var table = new Hashtable();
		if (entries != null) foreach (var pair in entries) table[pair.Key] = Decode(pair.Value);
		return table;
	}
}

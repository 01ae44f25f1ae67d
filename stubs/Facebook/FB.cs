// Stand-in for the Facebook SDK for Unity (Facebook.Unity): FB, its results and the access token.
// Sign-in succeeds as one local stand-in user: id from FB_USER_ID (default "100000000000001"), first name from
// FB_USER_NAME (default "Player"); FB_LOGIN_CANCEL=1 makes a login come back cancelled. The token is kept in
// PlayerPrefs, as the SDK keeps it on the device, so a later start is still signed in. Graph calls are answered
// by Graph.cs; app invites are logged and reported as sent. Every callback comes one frame later on the main loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	public static class FB
	{
		static FB() { Engine.Resetting += () => { IsInitialized = false; AccessToken.CurrentAccessToken = null; }; }

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		/// <summary>The SDK shows no overlay here, so onHideUnity is never called.</summary>
		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
		{
			Engine.NextFrame(() =>
			{
				AccessToken.CurrentAccessToken = AccessToken.Load();
				IsInitialized = true;
				Debug.Log("Facebook: initialised" + (IsLoggedIn ? ", signed in as " + AccessToken.CurrentAccessToken.UserId : ", not signed in"));
				onInitComplete?.Invoke();
			});
		}

		public static void ActivateApp() { Debug.Log("Facebook: app activation logged"); }

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback);
		}

		/// <summary>Grants what was asked on top of what the token of the same user already holds.</summary>
		static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			var asked = permissions == null ? new List<string>() : permissions.ToList();
			Engine.NextFrame(() =>
			{
				Result result;
				if (Environment.GetEnvironmentVariable("FB_LOGIN_CANCEL") == "1")
				{
					Debug.Log("Facebook: login cancelled by the user (FB_LOGIN_CANCEL=1)");
					result = new Result(new Dictionary<string, object> { ["cancelled"] = true }) { Cancelled = true };
				}
				else
				{
					string userId = StandInUser.Id;
					var old = AccessToken.CurrentAccessToken;
					var granted = (old != null && old.UserId == userId ? old.Permissions : new string[0]).Union(asked).ToList();
					AccessToken.CurrentAccessToken = new AccessToken(userId, granted);
					AccessToken.CurrentAccessToken.Save();
					Debug.Log("Facebook: signed in as " + userId + " (" + StandInUser.FirstName + ") with " + string.Join(", ", granted));
					result = new Result(new Dictionary<string, object>
					{
						["user_id"] = userId,
						["granted_permissions"] = granted.Cast<object>().ToList()
					});
				}
				callback?.Invoke(result);
			});
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
			AccessToken.Forget();
			Debug.Log("Facebook: signed out");
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			Result result = Graph.Answer(query, method, formData);
			Debug.Log("Facebook: Graph " + method + " " + query + (result.Error != null ? " failed: " + result.Error : ""));
			Engine.NextFrame(() => callback?.Invoke(result));
		}

		public static class Mobile
		{
			/// <summary>The stand-in user has no friends to pick; the invite is logged and reported as sent.</summary>
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
			{
				Debug.Log("Facebook: app invite sent with link " + appLinkUrl + (previewImageUrl != null ? " and image " + previewImageUrl : ""));
				var result = new Result(new Dictionary<string, object> { ["didComplete"] = true });
				Engine.NextFrame(() => callback?.Invoke(result));
			}
		}
	}

	public class AccessToken
	{
		const string PrefsKey = "Facebook.AccessToken";

		public static AccessToken CurrentAccessToken { get; internal set; }

		public string UserId { get; }
		public IEnumerable<string> Permissions { get; }

		internal AccessToken(string userId, IEnumerable<string> permissions)
		{
			UserId = userId;
			Permissions = permissions.ToList();
		}

		/// <summary>Kept as "userId|permission,permission".</summary>
		internal void Save() { PlayerPrefs.SetString(PrefsKey, UserId + "|" + string.Join(",", Permissions)); }
		internal static void Forget() { PlayerPrefs.DeleteKey(PrefsKey); }
		internal static AccessToken Load()
		{
			string saved = PlayerPrefs.GetString(PrefsKey, "");
			if (saved == "") return null;
			string[] parts = saved.Split('|');
			return new AccessToken(parts[0], parts[1].Split(',', StringSplitOptions.RemoveEmptyEntries));
		}
	}

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult { }
	public interface IAppInviteResult : IResult { }
	public interface IGraphResult : IResult
	{
		Texture2D Texture { get; }
	}

	/// <summary>One answer of the SDK; ResultDictionary holds Dictionary&lt;string, object&gt;, List&lt;object&gt;,
	/// string, long and bool, as the SDK's JSON parser gives them.</summary>
	sealed class Result : ILoginResult, IAppInviteResult, IGraphResult
	{
		public string Error { get; internal set; }
		public IDictionary<string, object> ResultDictionary { get; }
		public string RawResult { get; }
		public bool Cancelled { get; internal set; }
		public Texture2D Texture { get; internal set; }

		internal Result(Dictionary<string, object> dictionary)
		{
			ResultDictionary = dictionary;
			RawResult = JsonSerializer.Serialize(dictionary);
		}
	}

	static class StandInUser
	{
		internal static string Id { get { return Env("FB_USER_ID", "100000000000001"); } }
		internal static string FirstName { get { return Env("FB_USER_NAME", "Player"); } }
		static string Env(string name, string fallback)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}
	}

}

// Stand-in for the Facebook Graph API behind FB.API: it answers for the one stand-in user, from what the query
// asks. "/me?fields=..." gives id, first_name, name and picture (whose url is an empty file in the temporary folder, a
// file:// URL: WWW.texture is a blank texture whatever the bytes); "/ID/picture" gives a blank Texture2D; "/me/friends" and
// "/me/invitable_friends" are empty (the user has no friends); "/me/scores" POST stores the user's score for this
// run (publish_actions needed) and DELETE removes it; "/app/scores" GET lists the stored scores, highest first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Facebook.Unity
{
	static class Graph
	{
		static readonly Dictionary<string, long> scores = new Dictionary<string, long>();

		internal static Result Answer(string query, HttpMethod method, IDictionary<string, string> formData)
		{
			var token = AccessToken.CurrentAccessToken;
			if (token == null) return Error(2500, "OAuthException", "An active access token must be used to query information about the current user.");

			string path = query.TrimStart('/');
			var args = new Dictionary<string, string>();
			int q = path.IndexOf('?');
			if (q >= 0)
			{
				foreach (var pair in path.Substring(q + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
				{
					string[] kv = pair.Split('=', 2);
					args[kv[0]] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
				}
				path = path.Substring(0, q);
			}
			string[] parts = path.Split('/');
			string node = parts[0] == "me" ? token.UserId : parts[0];
			string edge = parts.Length > 1 ? parts[1] : "";
			bool isUser = node == token.UserId;
			if (!isUser && node != "app")
				return Error(100, "GraphMethodException", "Unsupported get request. Object with ID '" + node + "' does not exist.");

			if (isUser && edge == "" && method == HttpMethod.GET)
				return new Result(Profile(token.UserId, args.TryGetValue("fields", out var fields) ? fields : "id,name"));
			if (isUser && edge == "picture" && method == HttpMethod.GET)
				return new Result(new Dictionary<string, object>()) { Texture = new Texture2D(Size(args, "width"), Size(args, "height")) };
			if (isUser && (edge == "friends" || edge == "invitable_friends") && method == HttpMethod.GET)
				return new Result(new Dictionary<string, object> { ["data"] = new List<object>() });
			if (isUser && edge == "scores" && method != HttpMethod.GET)
			{
				if (!token.Permissions.Contains("publish_actions"))
					return Error(200, "OAuthException", "(#200) Requires extended permission: publish_actions");
				if (method == HttpMethod.DELETE) scores.Remove(token.UserId);
				else if (formData != null && formData.TryGetValue("score", out var score) && long.TryParse(score, out var value)) scores[token.UserId] = value;
				else return Error(100, "OAuthException", "(#100) The parameter score is required");
				return new Result(new Dictionary<string, object> { ["success"] = true });
			}
			if (!isUser && edge == "scores" && method == HttpMethod.GET)
			{
				var data = scores.OrderByDescending(s => s.Value).Select(s => (object)new Dictionary<string, object>
				{
					["score"] = s.Value,
					["user"] = new Dictionary<string, object> { ["id"] = s.Key, ["name"] = StandInUser.FirstName }
				}).ToList();
				return new Result(new Dictionary<string, object> { ["data"] = data });
			}
			return Error(100, "GraphMethodException", "Unsupported " + method + " request.");
		}

		/// <summary>The asked fields of the user; "picture.width(W).height(H)" gives the picture's data.</summary>
		static Dictionary<string, object> Profile(string id, string fields)
		{
			var answer = new Dictionary<string, object>();
			foreach (string field in Regex.Split(fields, @",(?![^(]*\))"))
			{
				string name = field.Split('.')[0].Trim();
				if (name == "id") answer["id"] = id;
				else if (name == "first_name" || name == "name") answer[name] = StandInUser.FirstName;
				else if (name == "picture")
				{
					int width = Modifier(field, "width"), height = Modifier(field, "height");
					answer["picture"] = new Dictionary<string, object>
					{
						["data"] = new Dictionary<string, object>
						{
							["height"] = (long)height,
							["is_silhouette"] = true,
							["url"] = PictureUrl(),
							["width"] = (long)width
						}
					};
				}
			}
			return answer;
		}

		/// <summary>Pictures are square, 50 pixels unless a size is asked.</summary>
		static int Size(Dictionary<string, string> args, string name)
		{
			return args.TryGetValue(name, out var value) && int.TryParse(value, out int size) ? size : 50;
		}

		static int Modifier(string field, string name)
		{
			var match = Regex.Match(field, @"\b" + name + @"\((\d+)\)");
			return match.Success ? int.Parse(match.Groups[1].Value) : 50;
		}

		static Result Error(long code, string type, string message)
		{
			var error = new Dictionary<string, object> { ["message"] = message, ["type"] = type, ["code"] = code };
			return new Result(new Dictionary<string, object> { ["error"] = error }) { Error = message };
		}

		/// <summary>The picture's file, written once to the temporary folder.</summary>
		static string PictureUrl()
		{
			string file = Path.Combine(Path.GetTempPath(), "facebook-stand-in-picture.png");
			if (!File.Exists(file)) File.WriteAllBytes(file, new byte[0]);
			return new Uri(file).AbsoluteUri;
		}
	}
}

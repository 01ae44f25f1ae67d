// Stand-in for UnityEngine.WWW: a real HTTP GET, started when the object is made; a coroutine that yields it waits
// until it is done. STANDIN_HTTP_SERVER (a server on this machine, never another host) takes the place of the
// scheme, host and port of every URL; with none set, every request fails as it does offline. A file:// URL reads
// the local file. As with a real request, none is done in the frame that makes it. texture is a blank 2x2
// Texture2D (nothing is drawn).
using System;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly Task<StandInHttp.Reply> request;
		readonly int frame = Time.frameCount;

		public WWW(string url) { request = StandInHttp.Get(url); }

		public bool isDone { get { return request.IsCompleted && Time.frameCount > frame; } }
		public override bool keepWaiting { get { return !isDone; } }

		/// <summary>Null while loading and on success, else what went wrong.</summary>
		public string error { get { return isDone ? request.Result.error : null; } }
		public string text { get { return isDone ? request.Result.text : ""; } }
		public Texture2D texture { get { return new Texture2D(2, 2); } }
		/// <summary>Frees what the engine held for the request: here nothing.</summary>
		public void Dispose() { }
	}
}

namespace UnityEngine.Networking
{
	/// <summary>The requests behind WWW, sent only to the server that STANDIN_HTTP_SERVER names on this machine.</summary>
	internal static class StandInHttp
	{
		internal sealed class Reply
		{
			public string error;
			public string text = "";
		}

		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };

		internal static Task<Reply> Get(string url)
		{
			if (Uri.TryCreate(url, UriKind.Absolute, out var file) && file.IsFile)
				return Task.FromResult(System.IO.File.Exists(file.LocalPath) ? new Reply { text = System.IO.File.ReadAllText(file.LocalPath) } : new Reply { error = "Couldn't open file " + file.LocalPath });
			string server = Environment.GetEnvironmentVariable("STANDIN_HTTP_SERVER");
			if (string.IsNullOrEmpty(server)) return Failed("Cannot resolve destination host");
			if (!Uri.TryCreate(server, UriKind.Absolute, out var local) || !(local.IsLoopback))
			{
				Debug.LogError("STANDIN_HTTP_SERVER must name a server on this machine: " + server);
				return Failed("Cannot resolve destination host");
			}
			if (!Uri.TryCreate(url, UriKind.Absolute, out var named) || (named.Scheme != "http" && named.Scheme != "https"))
				return Failed("Malformed URL");
			return Fetch(new Uri(local.GetLeftPart(UriPartial.Authority) + named.PathAndQuery));
		}

		static Task<Reply> Failed(string error) { return Task.FromResult(new Reply { error = error }); }

		static async Task<Reply> Fetch(Uri target)
		{
			try
			{
				using (var response = await client.GetAsync(target).ConfigureAwait(false))
				{
					var reply = new Reply { text = await response.Content.ReadAsStringAsync().ConfigureAwait(false) };
					if (!response.IsSuccessStatusCode) reply.error = (int)response.StatusCode + " " + response.ReasonPhrase;
					return reply;
				}
			}
			catch (TaskCanceledException) { return new Reply { error = "Request timeout" }; }
			catch (HttpRequestException) { return new Reply { error = "Cannot connect to destination host" }; }
		}
	}
}

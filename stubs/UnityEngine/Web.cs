// Part of the plain stand-in of the Unity engine: WWW and WWWForm, real HTTP through HttpClient. A frame waits a little
// for the requests in flight, so that game time, which the host steps faster than the wall clock, does not run ahead of them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		/// <summary>
		/// The encoding is ignored here and the value is always sent as UTF-8, unlike Unity, which
		/// encodes the value with the given encoding.
		/// </summary>
		public void AddField(string fieldName, string value, Encoding e) { AddField(fieldName, value); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}

		// urlencoded name=value pairs joined by '&'.
		public byte[] data
		{
			get { return Encoding.UTF8.GetBytes(string.Join("&", _fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value)))); }
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient s_client = new HttpClient(new HttpClientHandler { UseProxy = false, AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate });
		readonly CancellationTokenSource _cancel = new CancellationTokenSource();
		volatile bool _done;
		byte[] _bytes = new byte[0];
		string _error;

		public string url { get; private set; }
		public int responseCode { get; private set; }

		public WWW(string url) : this(url, (byte[])null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			var task = Task.Run(() => Fetch(url, postData, headers));
			lock (s_inFlight) s_inFlight.Add(new KeyValuePair<Task, DateTime>(task, DateTime.UtcNow));
		}

		// Each request holds up the frames for 3 s of wall-clock time at most.
		static readonly List<KeyValuePair<Task, DateTime>> s_inFlight = new List<KeyValuePair<Task, DateTime>>();
		static readonly TimeSpan s_inFlightWait = TimeSpan.FromSeconds(3);
		internal static void WaitForRequestsInFlight()
		{
			KeyValuePair<Task, DateTime>[] waiting;
			lock (s_inFlight)
			{
				s_inFlight.RemoveAll(p => p.Key.IsCompleted || DateTime.UtcNow - p.Value > s_inFlightWait);
				waiting = s_inFlight.ToArray();
			}
			foreach (var p in waiting)
			{
				TimeSpan left = s_inFlightWait - (DateTime.UtcNow - p.Value);
				if (left > TimeSpan.Zero) p.Key.Wait(left);
			}
		}

		/// <summary>
		/// This stub always downloads afresh and ignores version (and crc in the overload below),
		/// unlike Unity, which keeps a versioned cache and checks the crc.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return new WWW(url); }

		async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || !url.Contains("://"))
				{
					string path = url.Contains("://") ? new Uri(url).LocalPath : url;
					if (File.Exists(path)) { _bytes = await File.ReadAllBytesAsync(path, _cancel.Token); responseCode = 200; }
					else _error = "Couldn't open file " + path;
					return;
				}
				var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null)
				{
					req.Content = new ByteArrayContent(postData);
					req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (headers != null)
				{
					foreach (var h in headers)
					{
						if (req.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
						{
							req.Content.Headers.Remove(h.Key);
							req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
						else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				}
				using (var resp = await s_client.SendAsync(req, _cancel.Token))
				{
					responseCode = (int)resp.StatusCode;
					_bytes = await resp.Content.ReadAsByteArrayAsync();
					if (!resp.IsSuccessStatusCode) _error = responseCode + " " + resp.ReasonPhrase;
				}
			}
			catch (OperationCanceledException) { _error = "Request aborted"; }
			catch (Exception e) { _error = e.InnerException != null ? e.InnerException.Message : e.Message; }
			finally { _done = true; }
		}

		public bool isDone { get { return _done; } }
		public override bool keepWaiting { get { return !_done; } }
		/// <summary>
		/// This stub jumps from 0 to 1 when the request ends, while Unity reports the fraction
		/// downloaded so far.
		/// </summary>
		public float progress { get { return _done ? 1f : 0f; } }
		public string error { get { return _done ? _error : null; } }
		public byte[] bytes { get { return _done ? _bytes : new byte[0]; } }
		public string text
		{
			get
			{
				if (!_done) return "";
				var s = Encoding.UTF8.GetString(_bytes);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}
		public Texture2D texture { get { var t = new Texture2D(2, 2); LoadImageIntoTexture(t); return t; } }
		public AssetBundle assetBundle { get { return _done && _error == null ? AssetBundle.LoadFromMemory(_bytes) : null; } }
		public void LoadImageIntoTexture(Texture2D tex) { if (_done && tex != null) tex.LoadImage(_bytes); }
		public void Dispose() { if (!_done) _cancel.Cancel(); }

		// As Unity: '+' for a space, %XX for other reserved characters.
		public static string EscapeURL(string s) { return s == null ? null : WebUtility.UrlEncode(s); }
		/// <summary>
		/// The encoding is ignored and UTF-8 is used, unlike Unity, which escapes with the given
		/// encoding; UnEscapeURL below ignores its encoding the same way.
		/// </summary>
		public static string EscapeURL(string s, Encoding e) { return EscapeURL(s); }
		public static string UnEscapeURL(string s) { return s == null ? null : WebUtility.UrlDecode(s); }
		public static string UnEscapeURL(string s, Encoding e) { return UnEscapeURL(s); }
	}
}

// Plain stand-in of the game's server: HTTP on 127.0.0.1, in-process, in memory. It answers the endpoints RemoteSaves
// calls in the forms the client checks (hashes through the game's SimpleHash with the request's rid, the save response
// encrypted through the game's SimpleEncryption), with tuning, promos, gifts, win notifications and the tournaments (a regular
// one and a progressive jackpot) from data/server-data.json, and the downloadable files of data/files/ (promo bundles among
// them). Receipt verification always refuses.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
	public const string DATA_DIR = "GameServerData";

	private static HttpListener _listener;
	private static readonly object _lock = new object();
	private static JObject _serverData;

	public static string Url { get; private set; }

	// "required,optional" client versions served as the version file; a test may raise them.
	public static string VersionFile;

	// The seed of the game's generator sent with the tuning: a new one at each session's tuning unless the data file's
	// tuning fixes one ("rng"); a test may fix it.
	public static int? Seed;

	// The length of the tournaments' rounds in minutes: the data file's durationMinutes, unless a test makes short rounds.
	public static double? RoundMinutes;

	// Starts the server on 127.0.0.1 (port 0: a free port) and returns its base URL, e.g. "http://127.0.0.1:40123".
	public static string Start(int port = 0)
	{
		Stop();
		lock (_lock)
		{
			_serverData = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, DATA_DIR, "server-data.json")));
			VersionFile = (string)_serverData["versionFile"];
			Seed = (int?)_serverData["tuning"]["rng"];
			RoundMinutes = null;
			ResetState();
		}
		if (port == 0)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		Url = "http://" + IPAddress.Loopback + ":" + port;
		_listener = new HttpListener();
		_listener.Prefixes.Add(Url + "/");
		_listener.Start();
		HttpListener listener = _listener;
		Task.Run(() => Serve(listener));
		FC.Debug.Log("GameServer: listening on " + Url);
		return Url;
	}

	public static void Stop()
	{
		if (_listener != null)
		{
			try { _listener.Close(); } catch (Exception) { }
			_listener = null;
		}
	}

	private static async Task Serve(HttpListener listener)
	{
		while (listener.IsListening)
		{
			HttpListenerContext ctx;
			try { ctx = await listener.GetContextAsync(); }
			catch (Exception) { return; }
			_ = Task.Run(() => Answer(ctx));
		}
	}

	private static void Answer(HttpListenerContext ctx)
	{
		int status = 200;
		string text = null;
		byte[] file = null;
		try
		{
			byte[] body;
			using (MemoryStream ms = new MemoryStream())
			{
				ctx.Request.InputStream.CopyTo(ms);
				body = ms.ToArray();
			}
			Request req = new Request
			{
				Path = ctx.Request.Url.AbsolutePath.TrimEnd('/'),
				Query = ctx.Request.QueryString,
				Body = body,
				Form = System.Web.HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body)),
			};
			lock (_lock)
			{
				text = Route(req);
			}
			if (text == null)
			{
				file = ReadFile(req.Path);
			}
			if (text == null && file == null)
			{
				status = 404;
				text = "not found";
			}
		}
		catch (BadRequest e)
		{
			status = 400;
			text = e.Message;
		}
		catch (Exception e)
		{
			status = 500;
			text = e.Message;
			FC.Debug.LogError("GameServer: " + e);
		}
		try
		{
			byte[] bytes = file ?? Encoding.UTF8.GetBytes(text);
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = file != null ? "application/octet-stream" : "text/plain; charset=utf-8";
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			ctx.Response.Close();
		}
		catch (Exception)
		{
		}
	}

	// The files the game downloads from its file host (textures, bundles): data/files/<path>; a player's picture (what the
	// Facebook graph answers at /<id>/picture) is a blank one.
	private static byte[] ReadFile(string path)
	{
		path = path.EndsWith("/picture") ? "images/picture.png" : path;
		string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, DATA_DIR, "files"));
		string full = Path.GetFullPath(Path.Combine(root, path.TrimStart('/')));
		return full.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(full) ? File.ReadAllBytes(full) : null;
	}

	private class Request
	{
		public string Path;
		public NameValueCollection Query;
		public NameValueCollection Form;
		public byte[] Body;
	}

	private class BadRequest : Exception
	{
		public BadRequest(string message) : base(message) { }
	}

	// The request message of RemoteSaves, checked with its own hash and rid.
	private static PostData ReadPostData(Request req)
	{
		NameValueCollection f = req.Form;
		PostData pd = new PostData();
		pd.guid = f["guid"];
		pd.deviceId = f["deviceId"];
		pd.giftGuid = f["giftGuid"];
		pd.json = f["json"];
		pd.log = f["log"];
		pd.gameVersion = f["gameVersion"];
		pd.isError = f["isError"];
		pd.snId = f["snId"];
		pd.snType = ParseInt(f["snType"]);
		pd.forcePromo = f["forcePromo"];
		pd.env = f["env"];
		pd.rid = ParseInt(f["rid"]);
		pd.hash = f["hash"];
		if (!pd.ValidateMessage(pd.rid))
		{
			throw new BadRequest("bad hash");
		}
		return pd;
	}

	private static int ParseInt(string s)
	{
		int value;
		return int.TryParse(s, out value) ? value : 0;
	}

	// The hash a ValidatingMessage carries: its hash message, then ",rid" when the rid is set.
	private static string Hash(string hashMessage, int rid)
	{
		string message = rid != 0 ? string.Format("{0},{1}", hashMessage, rid) : hashMessage;
		return SimpleHash.Hash(Encoding.Unicode.GetBytes(message));
	}

	private static string Json(object o)
	{
		return JsonConvert.SerializeObject(o);
	}

	private static DateTime Now()
	{
		DateTime now = DateTime.UtcNow;
		return new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
	}
}

// The endpoints of the game's server stand-in (see GameServer.cs) and the players' state they keep in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
	private class Account
	{
		public string guid;
		public string deviceId;
		public string save;
		public int version;
		public DateTime created;
		public HashSet<string> claimedGifts = new HashSet<string>();
		public JObject jackpotGift;
	}

	private class Score
	{
		public string guid;
		public string name;
		public string fbId;
		public double score;
	}

	private static Dictionary<string, Account> _accounts;
	private static Dictionary<string, string> _snIds;
	private static Dictionary<string, List<Score>> _scores;
	private static List<KeyValuePair<string, PostData>> _received;
	private static Dictionary<string, double> _pools;
	private static DateTime _roundsStart;	// rounds are counted from the server's start

	private static void ResetState()
	{
		_roundsStart = Now();
		_accounts = new Dictionary<string, Account>();
		_snIds = new Dictionary<string, string>();
		_scores = new Dictionary<string, List<Score>>();
		_received = new List<KeyValuePair<string, PostData>>();
		_pools = new Dictionary<string, double>();
	}

	// The save of a player as the server holds it: the 12-character checksum, then the json.
	public static string GetSave(string guid)
	{
		lock (_lock)
		{
			Account acc;
			return _accounts.TryGetValue(guid ?? string.Empty, out acc) ? acc.save : null;
		}
	}

	// The messages the game posted to the tracking and log endpoints ("/utd/event2", "/logs/postLog"), in order.
	public static List<PostData> Received(string path)
	{
		lock (_lock)
		{
			return _received.Where(r => r.Key == path).Select(r => r.Value).ToList();
		}
	}

	private static string Route(Request req)
	{
		switch (req.Path)
		{
			case "/saves/put2": return Save(req.Body);
			case "/saves/new": return NewGuid(ReadPostData(req));
			case "/saves/addSnId": return RegisterSnId(ReadPostData(req));
			case "/saves/getDataForUsers": ReadPostData(req); return "{}";
			case "/tuning/time": return ServerTime(ReadPostData(req));
			case "/tuning/registerGuid": return RegisterGuid(ReadPostData(req));
			case "/utd/event2":
			case "/logs/postLog": _received.Add(new KeyValuePair<string, PostData>(req.Path, ReadPostData(req))); return "0";
			case "/utd/user":
			case "/friend/saveFriendInvites": ReadPostData(req); return "0";
			case "/friend/inviteCount": return FriendCount(ReadPostData(req));
			case "/gifts/getGifts": return GetGifts(ReadPostData(req));
			case "/gifts/claimGift": return ClaimGift(ReadPostData(req));
			case "/winNotification/WinNotifs": return WinNotifs(ReadPostData(req));
			case "/leaderboard/List": return Tournaments(ReadPostData(req));
			case "/leaderboard/PostScore": return PostScore(req, false);
			case "/leaderboard/PostProgressiveScore": return PostScore(req, false, true);
			case "/leaderboard/PostScoreFinal": return PostScore(req, true);
			case "/leaderboard/MyScores": return MyScores(req.Query["playerGuid"]);
			case "/leaderboard/Scores": return Json(Ranks(req.Query["tournamentKey"]).Skip(Math.Max(0, ParseInt(req.Query["startRank"]))).Take(ParseInt(req.Query["numScores"])));
			case "/leaderboard/Results": return Results(req);
			case "/leaderboard/Payout":
			case "/leaderboard/PayoutWithKey": return Config(req.Query["key"])["payouts"].ToString();
			case "/verify": return Verify(req.Body);
			case "/rv/a": return VerifyReceipt(ReadPostData(req));
		}
		if (req.Path.StartsWith("/fb/"))
		{
			ReadPostData(req);
			return Json(new { error = "facebook is not available on this server" });
		}
		if (req.Path.StartsWith("/version-") && req.Path.EndsWith(".txt"))
		{
			return VersionFile;
		}
		return null;
	}

	private static Account GetAccount(string guid, string deviceId)
	{
		if (string.IsNullOrEmpty(guid))
		{
			throw new BadRequest("no guid");
		}
		Account acc;
		if (!_accounts.TryGetValue(guid, out acc))
		{
			acc = new Account { guid = guid, deviceId = deviceId, created = Now() };
			_accounts.Add(guid, acc);
		}
		return acc;
	}

	private static Account NewAccount(string deviceId)
	{
		return GetAccount(Guid.NewGuid().ToString("N"), deviceId);
	}

	// Body: [client version][12-char checksum][get tuning][get promos][save json]. Answer: the encrypted SaveResponse.
	private static string Save(byte[] body)
	{
		if (body.Length <= 15)
		{
			return "-3";
		}
		string checksum = Encoding.UTF8.GetString(body, 1, 12);
		bool getTuning = body[13] == 1;
		bool getPromos = body[14] != 0;
		string json = Encoding.UTF8.GetString(body, 15, body.Length - 15);
		if (HelperMethods.GetValidatingMessageHash(json) != checksum)
		{
			throw new BadRequest("save checksum does not match");
		}
		JObject pd = JObject.Parse(json);
		string guid = (string)pd["guid"];
		string deviceId = (string)pd["deviceId"];
		int clientVersion = (int?)pd["versionNumber"] ?? -1;
		if (string.IsNullOrEmpty(deviceId))
		{
			throw new BadRequest("no device id");
		}
		JObject gr = null;
		Account acc = null;
		int saveVersion;
		if (string.IsNullOrEmpty(guid))
		{
			// a device that already has a game here gets it back (the cloud sync); else a new guid
			acc = _accounts.Values.FirstOrDefault(a => a.deviceId == deviceId && a.save != null);
			gr = acc != null ? GuidResponse(acc.guid, true, deviceId, acc.save, 0) : null;
		}
		else
		{
			acc = GetAccount(guid, deviceId);
			if (acc.deviceId != deviceId)
			{
				return RemoteSaves.DEVICEID_GUID_MISMATCH_ERROR;
			}
		}
		if (gr != null)
		{
			saveVersion = -2;
		}
		else
		{
			if (acc == null)
			{
				acc = NewAccount(deviceId);
				gr = GuidResponse(acc.guid, false, deviceId, null, 0);
			}
			acc.version = saveVersion = Math.Max(acc.version, clientVersion) + 1;
			pd["guid"] = acc.guid;
			string stored = pd.ToString(Newtonsoft.Json.Formatting.None);
			acc.save = HelperMethods.GetValidatingMessageHash(stored) + stored;
		}
		JObject response = new JObject
		{
			["saveVersion"] = saveVersion,
			["deviceId"] = deviceId,
			["gr"] = gr,
			["t"] = getTuning ? Tuning(deviceId) : null,
			["dt"] = getTuning ? _serverData["dynamicTuning"] : null,
			["p"] = getPromos ? _serverData["promos"] : null,
		};
		Console.WriteLine(string.Format("GameServer: save answered: guid({0}) saveVersion({1}) newGuid({2}) tuning({3}) serverTime({4})",
			(string)(gr ?? pd)["guid"], saveVersion, gr != null && !(bool)gr["hasData"], getTuning, getTuning ? response["t"]["serverTime"] : null));
		string responseJson = Json(response);
		byte[] encrypted = SimpleEncryption.EncryptBytes(HelperMethods.GetValidatingMessageHash(responseJson) + responseJson);
		return Convert.ToBase64String(encrypted);
	}

	private static JObject Tuning(string deviceId)
	{
		JObject t = (JObject)_serverData["tuning"].DeepClone();
		t["deviceId"] = deviceId;
		t["serverTime"] = Now();
		t["rng"] = Seed ?? Random.Shared.Next();
		return t;
	}

	private static JObject GuidResponse(string guid, bool hasData, string deviceId, string pdJson, int rid)
	{
		DateTime date = Now();
		StringBuilder sb = new StringBuilder();
		sb.Append(guid).Append(',').Append(hasData).Append(',').Append(deviceId).Append(',');
		sb.AppendSpecial(date);
		if (!string.IsNullOrEmpty(pdJson))
		{
			sb.Append(',').Append(pdJson);
		}
		return new JObject
		{
			["guid"] = guid, ["hasData"] = hasData, ["deviceId"] = deviceId, ["pdJson"] = pdJson, ["date"] = date,
			["rid"] = rid, ["hash"] = Hash(sb.ToString(), rid),
		};
	}

	private static string NewGuid(PostData pd)
	{
		return Json(GuidResponse(NewAccount(pd.deviceId).guid, false, pd.deviceId, null, pd.rid));
	}

	// The device that asks takes the guid over (the answer to a device/guid conflict).
	private static string RegisterGuid(PostData pd)
	{
		GetAccount(pd.guid, pd.deviceId).deviceId = pd.deviceId;
		return "0";
	}

	// A social network id already linked to another game answers that game, whose guid the asking device takes over.
	private static string RegisterSnId(PostData pd)
	{
		string owner;
		if (!string.IsNullOrEmpty(pd.snId) && _snIds.TryGetValue(pd.snId, out owner) && owner != pd.guid && _accounts[owner].save != null)
		{
			_accounts[owner].deviceId = pd.deviceId;
			return Json(GuidResponse(owner, true, pd.deviceId, _accounts[owner].save, pd.rid));
		}
		GetAccount(pd.guid, pd.deviceId);
		_snIds[pd.snId ?? string.Empty] = pd.guid;
		return Json(GuidResponse(pd.guid, false, pd.deviceId, null, pd.rid));
	}

	private static string ServerTime(PostData pd)
	{
		DateTime dt = Now();
		StringBuilder sb = new StringBuilder();
		sb.AppendSpecial(dt);
		return Json(new JObject { ["dt"] = dt, ["d"] = pd.deviceId, ["rid"] = pd.rid, ["hash"] = Hash(sb.ToString(), pd.rid) });
	}

	private static string FriendCount(PostData pd)
	{
		return Json(new JObject { ["cnt"] = 0, ["deviceId"] = pd.deviceId, ["rid"] = pd.rid, ["hash"] = Hash(string.Empty, pd.rid) });
	}

	private static string GetGifts(PostData pd)
	{
		Account acc = GetAccount(pd.guid, pd.deviceId);
		JArray gifts = new JArray();
		StringBuilder sb = new StringBuilder();
		sb.Append(pd.guid).Append(',').Append(pd.deviceId);
		foreach (JToken g in _serverData["gifts"])
		{
			string giftGuid = (string)g["giftGuid"] + "-" + acc.guid;
			if (acc.claimedGifts.Contains(giftGuid))
			{
				continue;
			}
			AddGift(gifts, sb, new JObject
			{
				["guid"] = acc.guid, ["giftGuid"] = giftGuid, ["versionNumber"] = null, ["createdDate"] = acc.created,
				["prizeId"] = (int)Enum.Parse(typeof(TreasurePrizeType), (string)g["prize"]), ["quantity"] = (ulong)g["quantity"],
				["giftDescription"] = g["giftDescription"], ["claimed"] = false, ["isAdmin"] = false, ["giftSource"] = g["giftSource"],
			});
		}
		// the prizes of the ended rounds the player has not claimed: their gifts, and their final scores by key
		JObject finalScores = new JObject();
		foreach (string key in _scores.Keys.Where(k => PlayerScore(k, acc.guid) != null).ToList())
		{
			JArray prizes = TournamentGifts(key, acc);
			if (prizes.Any(p => !(bool)p["claimed"]))
			{
				foreach (JToken p in prizes)
				{
					AddGift(gifts, sb, (JObject)p);
				}
				finalScores[key] = UserScore(key, acc, 0);
			}
		}
		string json = Json(finalScores);
		sb.Append(',').Append(pd.rid.ToString("d")).Append(',').Append(json);
		return Json(new JObject
		{
			["freeGifts"] = gifts, ["guid"] = pd.guid, ["deviceId"] = pd.deviceId, ["json"] = json,
			["rid"] = pd.rid, ["hash"] = Hash(sb.ToString(), pd.rid),
		});
	}

	// A gift of a gift list, and its part of the list's hash (FreeGifts.GetHashMessage).
	private static void AddGift(JArray gifts, StringBuilder sb, JObject g)
	{
		sb.Append(',').Append((string)g["guid"]).Append(',').Append((string)g["giftGuid"]).Append(',').Append(',');
		sb.AppendSpecial((DateTime)g["createdDate"]);
		sb.Append(',').Append((int)g["prizeId"]).Append(',').Append((ulong)g["quantity"]).Append(',').Append((string)g["giftDescription"]);
		sb.Append(',').Append((bool)g["claimed"]).Append(',').Append(false).Append(',').Append((string)g["giftSource"]);
		gifts.Add(g);
	}

	private static string ClaimGift(PostData pd)
	{
		GetAccount(pd.guid, pd.deviceId).claimedGifts.Add(pd.giftGuid);
		return Json(GuidResponse(pd.giftGuid, false, pd.deviceId, null, pd.rid));
	}

	private static string WinNotifs(PostData pd)
	{
		JArray notifs = new JArray();
		foreach (JToken n in _serverData["winNotifications"])
		{
			JObject notif = (JObject)n.DeepClone();
			notif["timestamp"] = Now().AddMinutes(-(double)n["minutesAgo"]);
			notif.Remove("minutesAgo");
			notifs.Add(notif);
		}
		return Json(GuidResponse(pd.guid, true, pd.deviceId, Json(notifs), pd.rid));
	}

	// The data file's tournaments: the regular one and the progressive jackpot; a key starts with its tournament's type.
	private static JToken[] Configs()
	{
		return new[] { _serverData["tournament"], _serverData["progressive"] };
	}

	private static JToken Config(string key)
	{
		return Configs().FirstOrDefault(t => (key ?? string.Empty).StartsWith((string)t["type"] + "-")) ?? _serverData["tournament"];
	}

	// The current round of a tournament: its key (ending with the round's start in seconds), start and end.
	private static string CurrentTournament(JToken t, out DateTime start, out DateTime end)
	{
		long seconds = RoundSeconds(t);
		long startSecond = (long)(_roundsStart - DateTime.UnixEpoch).TotalSeconds + (long)(Now() - _roundsStart).TotalSeconds / seconds * seconds;
		start = DateTime.UnixEpoch.AddSeconds(startSecond);
		end = start.AddSeconds(seconds);
		return string.Format("{0}-{1}-{2}", t["type"], t["theme"], startSecond);
	}

	private static long RoundSeconds(JToken t)
	{
		return (long)((RoundMinutes ?? (double)t["durationMinutes"]) * 60);
	}

	// The end of the round a key names.
	private static DateTime RoundEnd(string key)
	{
		return DateTime.UnixEpoch.AddSeconds(long.Parse(key.Substring(key.LastIndexOf('-') + 1)) + RoundSeconds(Config(key)));
	}

	private static List<Score> Scores(string key)
	{
		List<Score> scores;
		if (!_scores.TryGetValue(key ?? string.Empty, out scores))
		{
			scores = Config(key)["players"].Select(p => new Score { guid = (string)p["g"], name = (string)p["n"], fbId = (string)p["f"], score = (double)p["s"] }).ToList();
			_scores[key ?? string.Empty] = scores;
		}
		return scores;
	}

	private static List<JObject> Ranks(string key)
	{
		List<Score> sorted = Scores(key).OrderByDescending(s => s.score).ToList();
		List<JObject> ranks = new List<JObject>();
		for (int i = 0; i < sorted.Count; i++)
		{
			JToken payout = Payout(key, i);
			ranks.Add(new JObject
			{
				["g"] = sorted[i].guid, ["n"] = sorted[i].name, ["f"] = sorted[i].fbId, ["s"] = sorted[i].score, ["r"] = i,
				["p"] = payout == null ? 0 : payout["c"], ["x"] = payout == null ? 0 : payout["x"],
			});
		}
		return ranks;
	}

	// Ranks are 0-based (the top score is rank 0); the payout table's ranges count from 1.
	private static JToken Payout(string key, long rank)
	{
		return Config(key)["payouts"].FirstOrDefault(p => (long)p["p"][0] <= rank + 1 && rank + 1 <= (long)p["p"][1]);
	}

	private static Score PlayerScore(string key, string guid)
	{
		return Scores(key).FirstOrDefault(s => s.guid == guid);
	}

	private static long Rank(string key, string guid)
	{
		JObject rank = Ranks(key).FirstOrDefault(r => (string)r["g"] == guid);
		return rank == null ? Scores(key).Count : (long)rank["r"];
	}

	private static double Pool(string key)
	{
		double pool;
		return _pools.TryGetValue(key, out pool) ? pool : (double)Config(key)["prizePool"];
	}

	private static string Tournaments(PostData pd)
	{
		return Json(new JArray(Configs().Select(t => Tournament(t, pd))));
	}

	private static JObject Tournament(JToken t, PostData pd)
	{
		DateTime start, end;
		string key = CurrentTournament(t, out start, out end);
		Score score = PlayerScore(key, pd.guid);
		double yourScore = score == null ? 0 : score.score;
		double yourBet = 0;
		long yourRank = Rank(key, pd.guid);
		int unlockLevel = (int)t["unlockLevel"];
		string theme = (string)t["theme"];
		string supportedThemes = (string)t["supportedThemes"];
		string displayName = (string)t["displayName"];
		double minBetAmount = (double)t["minBetAmount"];
		bool forceJoin = false;
		float gemsOnReels = 0f, bigWinPoints = 0f, betAnte = 0f;
		bool ianPointMode = false;
		StringBuilder sb = new StringBuilder();
		sb.Append(pd.guid).Append(",").AppendFormat("{0:r}", yourBet).Append(",").Append(yourRank).Append(",");
		sb.AppendFormat("{0:r}", yourScore).Append(",").Append(key).Append(",").Append(unlockLevel).Append(",").Append(theme);
		if (!string.IsNullOrEmpty(supportedThemes))
		{
			sb.Append(supportedThemes).Append(",");
		}
		sb.Append(minBetAmount).Append(",").Append(forceJoin).Append(",").Append(gemsOnReels).Append(",").Append(bigWinPoints);
		sb.Append(",").Append(ianPointMode).Append(",").Append(displayName).Append(",").Append(betAnte);
		JObject tournament = new JObject
		{
			["key"] = key, ["name"] = t["name"], ["displayName"] = displayName, ["image"] = t["image"], ["theme"] = theme,
			["durationMinutes"] = RoundSeconds(t) / 60.0, ["special"] = false,
			["startSeconds"] = (start - DateTime.UtcNow).TotalSeconds, ["endSeconds"] = (end - DateTime.UtcNow).TotalSeconds,
			["startTime"] = start, ["endTime"] = end, ["unlockLevel"] = unlockLevel, ["numPlayers"] = Scores(key).Count,
			["prizePool"] = Pool(key), ["xpPool"] = t["xpPool"], ["guid"] = pd.guid, ["yourScore"] = yourScore,
			["yourRank"] = yourRank, ["yourBet"] = yourBet, ["supportedThemes"] = supportedThemes, ["minBetAmount"] = minBetAmount,
			["forceJoin"] = forceJoin, ["gemsOnReels"] = gemsOnReels, ["bigWinPoints"] = bigWinPoints, ["ianPointMode"] = ianPointMode,
			["betAnte"] = betAnte, ["rid"] = pd.rid, ["hash"] = Hash(sb.ToString(), pd.rid),
		};
		return tournament;
	}

	// A LeaderboardScore posted as a form (g, k, s, b, v, d, hash and, for the final score, rid).
	private static string PostScore(Request req, bool final, bool progressive = false)
	{
		var f = req.Form;
		double s = double.Parse(f["s"]);
		double b = double.Parse(f["b"]);
		int rid = ParseInt(f["rid"]);
		StringBuilder sb = new StringBuilder();
		sb.Append(f["g"]).Append(",").Append(s.ToString("r")).Append(",").Append(f["k"]).Append(",").Append(",");
		sb.Append(b).Append(",").Append(ParseInt(f["v"])).Append(",").Append(f["d"]).Append(",");
		if (Hash(sb.ToString(), rid) != f["hash"])
		{
			throw new BadRequest("bad hash");
		}
		Account acc = GetAccount(f["g"], f["d"]);
		if (acc.deviceId != f["d"])
		{
			return final ? Json(new { score = double.Parse(RemoteSaves.DEVICEID_GUID_MISMATCH_ERROR) }) : progressive ? Json(new { n = RemoteSaves.DEVICEID_GUID_MISMATCH_ERROR })
				: Json(new { e = double.Parse(RemoteSaves.DEVICEID_GUID_MISMATCH_ERROR) });
		}
		string key = f["k"];
		Score score = PlayerScore(key, acc.guid);
		if (score == null)
		{
			score = new Score { guid = acc.guid, name = "Player" };
			Scores(key).Add(score);
		}
		score.score = Math.Max(score.score, s);
		DateTime end;
		string currentKey = CurrentTournament(Config(key), out _, out end);
		if (final)
		{
			return Json(UserScore(key, acc, rid));
		}
		if (progressive)
		{
			return Json(Jackpot(key, acc, end));
		}
		List<JObject> ranks = Ranks(key);
		return Json(new JObject
		{
			["r"] = new JArray(ranks.Take(100)), ["p"] = Pool(key), ["c"] = ranks.Count,
			["e"] = key == currentKey ? (end - DateTime.UtcNow).TotalSeconds : 0, ["k"] = key,
		});
	}

	// The progressive jackpot: the pool grows by "contribution" at every progressive post (the client sends no bets for it); the
	// post that brings it to "mustHitBy" wins the pool, kept for the player as a gift until claimed or "giftSeconds" after the
	// round's end; the pool starts again from "prizePool".
	private static JObject Jackpot(string key, Account acc, DateTime end)
	{
		JToken t = Config(key);
		double pool = Pool(key) + (double)t["contribution"];
		if (pool >= (double)t["mustHitBy"] && (acc.jackpotGift == null || acc.claimedGifts.Contains((string)acc.jackpotGift["giftGuid"])))
		{
			acc.jackpotGift = new JObject
			{
				["guid"] = acc.guid, ["giftGuid"] = key + "-jackpot-" + Guid.NewGuid().ToString("N"), ["createdDate"] = Now(),
				["prizeId"] = (int)TreasurePrizeType.CoinVariableAmount, ["quantity"] = (ulong)pool, ["giftDescription"] = t["displayName"],
				["claimed"] = false, ["isProgressive"] = true, ["giftSource"] = "progressive",
			};
			pool = (double)t["prizePool"];
		}
		_pools[key] = pool;
		JObject gift = acc.jackpotGift != null && !acc.claimedGifts.Contains((string)acc.jackpotGift["giftGuid"]) ? acc.jackpotGift : null;
		return new JObject
		{
			["p"] = (ulong)pool, ["g"] = gift, ["s"] = t["giftSeconds"], ["f"] = null, ["n"] = gift == null ? null : "Player",
			["w"] = gift == null ? 0 : gift["quantity"], ["e"] = false, ["t"] = end,
		};
	}

	// A player's score in a round; final once the round has ended, with the prizes as gifts (coins, then XP) to claim.
	private static JObject UserScore(string key, Account acc, int rid)
	{
		string guid = acc.guid;
		Score score = PlayerScore(key, guid);
		double s = score == null ? 0 : score.score;
		long rank = Rank(key, guid);
		JToken payout = Payout(key, rank);
		ulong coinPrize = payout == null ? 0 : (ulong)payout["c"];
		ulong xpPrize = payout == null ? 0 : (ulong)payout["x"];
		DateTime endDate = RoundEnd(key);
		bool final = Now() >= endDate;
		JArray prizes = TournamentGifts(key, acc);
		string gifts = prizes.Count == 0 ? null : Json(new JObject { ["freeGifts"] = prizes, ["guid"] = guid });
		string machine = (string)Config(key)["theme"];
		string displayName = (string)Config(key)["displayName"];
		StringBuilder sb = new StringBuilder();
		sb.Append(guid).Append(",").Append(key).Append(",").Append(s.ToString("r")).Append(",").Append(rank.ToString("d")).Append(",");
		sb.Append(final).Append(",");
		sb.AppendSpecial(endDate);
		sb.Append(",").Append(coinPrize.ToString("d")).Append(",").Append(xpPrize.ToString("d")).Append(",").Append(gifts);
		sb.Append(",").Append(machine).Append(",").Append(displayName).Append(",").Append(rid.ToString("d"));
		return new JObject
		{
			["guid"] = guid, ["key"] = key, ["score"] = s, ["rank"] = rank, ["final"] = final, ["endDate"] = endDate,
			["coinPrize"] = coinPrize, ["xpPrize"] = xpPrize, ["gifts"] = gifts, ["machine"] = machine, ["displayName"] = displayName,
			["rid"] = rid, ["hash"] = Hash(sb.ToString(), rid),
		};
	}

	// The prizes of an ended round for a player: a coin gift and an XP gift (Tournament.GetCoinGiftGuid / GetXpGiftGuid), none
	// without a payout for the player's rank.
	private static JArray TournamentGifts(string key, Account acc)
	{
		JToken payout = Payout(key, Rank(key, acc.guid));
		JArray gifts = new JArray();
		if (payout == null || Now() < RoundEnd(key))
		{
			return gifts;
		}
		foreach (var prize in new[] { (global::Tournament.GetCoinGiftGuid(key), TreasurePrizeType.CoinVariableAmount, (ulong)payout["c"]),
			(global::Tournament.GetXpGiftGuid(key), TreasurePrizeType.ExperienceVariableAmount, (ulong)payout["x"]) })
		{
			gifts.Add(new JObject
			{
				["guid"] = acc.guid, ["giftGuid"] = prize.Item1, ["versionNumber"] = null, ["createdDate"] = RoundEnd(key),
				["prizeId"] = (int)prize.Item2, ["quantity"] = prize.Item3, ["giftDescription"] = Config(key)["displayName"],
				["claimed"] = acc.claimedGifts.Contains(prize.Item1), ["isAdmin"] = false, ["isTournament"] = true, ["giftSource"] = "tournament",
			});
		}
		return gifts;
	}

	private static string MyScores(string guid)
	{
		return Json(_scores.Keys.Where(k => PlayerScore(k, guid) != null).Select(k => UserScore(k, _accounts[guid], 0)).ToList());
	}

	private static string Results(Request req)
	{
		string guid = req.Query["playerGuid"];
		List<JObject> ranks = Ranks(req.Query["tournamentKey"]);
		int index = Math.Max(0, ranks.FindIndex(r => (string)r["g"] == guid));
		int from = Math.Max(0, index - ParseInt(req.Query["ranksAbove"]));
		int to = Math.Min(ranks.Count - 1, index + ParseInt(req.Query["ranksBelow"]));
		return Json(ranks.GetRange(from, to - from + 1));
	}

	// A PersistedDataChangeSet posted as its encrypted bytes: every change is taken as verified.
	private static string Verify(byte[] body)
	{
		byte[] plain = SimpleEncryption.DecryptBytes(Convert.ToBase64String(body));
		if (plain == null)
		{
			throw new BadRequest("cannot decrypt");
		}
		JObject set = JObject.Parse(Encoding.UTF8.GetString(plain));
		string guid = (string)set["_guid"];
		string deviceId = (string)set["_deviceId"];
		ulong changeId = Math.Max((ulong)set["_minChangeId"], (ulong)set["_maxChangeId"]);
		int rid = (int)set["rid"];
		int result = 0;
		StringBuilder sb = new StringBuilder();
		sb.Append(guid).Append(",").Append(deviceId).Append(",,,").Append(changeId).Append(",").Append(result).Append(",,,");
		sb.AppendSpecial((GenericKeyValueCollection)null);
		return Json(new JObject
		{
			["_guid"] = guid, ["_deviceId"] = deviceId, ["_changeId"] = changeId, ["_result"] = result,
			["rid"] = rid, ["hash"] = Hash(sb.ToString(), rid),
		});
	}

	// Receipts are never accepted by this stand-in.
	private static string VerifyReceipt(PostData pd)
	{
		bool valid = false;
		StringBuilder sb = new StringBuilder();
		sb.Append(pd.giftGuid).Append(',').Append(valid).Append(',').Append(pd.guid).Append(',').Append(pd.deviceId);
		return Json(new JObject
		{
			["guid"] = pd.guid, ["valid"] = valid, ["deviceId"] = pd.deviceId, ["receiptId"] = pd.giftGuid,
			["rid"] = pd.rid, ["hash"] = Hash(sb.ToString(), pd.rid),
		});
	}
}

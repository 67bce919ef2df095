// Stand-in for the CalmeTec game server API: accounts, cloud saves, inventory, shop, gacha, high scores; one JSON file per user.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

static class CalmeTec
{
	static readonly object state_lock = new object();
	static readonly Dictionary<string, JsonObject> users = new Dictionary<string, JsonObject>();
	static readonly Dictionary<string, string> token_to_user = new Dictionary<string, string>();
	static readonly HashSet<string> open_types = new HashSet<string> { "CalmeTecPingRequest", "CalmeTecCreateUserRequest", "CalmeTecAuthUserRequest", "CalmeTecStripeProductListingRequest", "CalmeTecHighScoresGenerationRequest" };
	static readonly HashSet<string> authed_types = new HashSet<string> { "CalmeTecSyncRequest", "CalmeTecChangeUserCredentialsRequest", "CalmeTecGetInventoryRequest", "CalmeTecGachaPullRequest", "CalmeTecStripePaymentIntentRequest" };
	static string users_dir;
	static string intents_dir;

	public static void Load()
	{
		users_dir = Path.Combine(Server.data_dir, "users");
		intents_dir = Path.Combine(Server.data_dir, "payment_intents");
		Directory.CreateDirectory(users_dir);
		Directory.CreateDirectory(intents_dir);
		foreach (string file in Directory.GetFiles(users_dir, "*.json"))
		{
			var user = JsonNode.Parse(File.ReadAllText(file)).AsObject();
			users[(string)user["user_id"]] = user;
			foreach (JsonNode token in user["tokens"].AsArray()) token_to_user[(string)token] = (string)user["user_id"];
		}
	}

	static (int, string, string) Json(int status, JsonNode body, string note) => (status, body.ToJsonString(), note);
	static (int, string, string) Error(int status, string message, string note) => Json(status, new JsonObject { ["status"] = "error", ["error"] = message }, note);
	static string Str(JsonNode request, params string[] names)
	{
		foreach (string name in names)
		{
			if (request[name] != null) return request[name].ToString();
		}
		return "";
	}

	public static (int, string, string) Handle(JsonNode request)
	{
		if (request is not JsonObject) return Error(400, "body is not a JSON object", null);
		string type = Str(request, "type");
		string game_id = Str(request, "game_id");
		if (game_id == "" || game_id == "???") game_id = "esc";
		lock (state_lock)
		{
			JsonObject user = null;
			string jwt = Str(request, "jwt");
			if (token_to_user.TryGetValue(jwt, out string user_id)) user = users[user_id];
			if (!authed_types.Contains(type) && !open_types.Contains(type)) return Error(400, "unknown request type [" + type + "]", type);
			if (authed_types.Contains(type) && user == null) return Error(401, "missing or invalid token", type);
			switch (type)
			{
				case "CalmeTecPingRequest":
					return Json(200, new JsonObject { ["status"] = "ok", ["server_time"] = DateTime.UtcNow.ToString("o") }, type);
				case "CalmeTecCreateUserRequest":
					return CreateUser(Str(request, "email", "user_email").Trim(), Str(request, "password", "user_password"), type);
				case "CalmeTecAuthUserRequest":
					return AuthUser(Str(request, "email", "user_email").Trim(), Str(request, "password", "user_password"), type);
				case "CalmeTecChangeUserCredentialsRequest":
					return ChangeCredentials(user, jwt, Str(request, "new_email").Trim(), Str(request, "new_password"), type);
				case "CalmeTecSyncRequest":
					return Sync(user, Str(request, "sync_data"), type);
				case "CalmeTecGetInventoryRequest":
					EnsureDecks(user, game_id);
					return Json(200, new JsonObject { ["pk"] = (string)user["user_id"], ["inventory"] = user["inventory"].DeepClone(), ["timestamp"] = DateTime.UtcNow.ToString("o") }, type);
				case "CalmeTecStripeProductListingRequest":
					return Json(200, new JsonObject { ["available_products"] = Products().DeepClone() }, type);
				case "CalmeTecGachaPullRequest":
					return GachaPull(user, game_id, Str(request, "character_id", "id"), type);
				case "CalmeTecStripePaymentIntentRequest":
					return PaymentIntent(user, Str(request, "deal_id"), type);
				default:
					return HighScores(type);
			}
		}
	}

	// ---- accounts

	static JsonObject NewUser()
	{
		string id = "u_" + Convert.ToHexString(RandomNumberGenerator.GetBytes(6)).ToLowerInvariant();
		var user = new JsonObject
		{
			["user_id"] = id, ["user_name"] = "", ["user_email"] = "",
			["password_salt"] = "", ["password_hash"] = "", ["created"] = DateTime.UtcNow.ToString("o"), ["tokens"] = new JsonArray(),
			["prefs"] = new JsonObject(), ["inventory"] = new JsonObject { ["premium_currency"] = 0, ["character_inventories"] = new JsonObject() },
		};
		users[id] = user;
		return user;
	}

	static string IssueToken(JsonObject user)
	{
		string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
		user["tokens"].AsArray().Add(token);
		token_to_user[token] = (string)user["user_id"];
		return token;
	}

	static void Save(JsonObject user)
	{
		File.WriteAllText(Path.Combine(users_dir, (string)user["user_id"] + ".json"), user.ToJsonString());
	}

	static string Hash(string salt, string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(salt + ":" + password))).ToLowerInvariant();

	static void SetPassword(JsonObject user, string password)
	{
		string salt = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
		user["password_salt"] = salt;
		user["password_hash"] = Hash(salt, password);
	}

	static JsonObject FindByEmail(string email) => users.Values.FirstOrDefault(u => string.Equals((string)u["user_email"], email, StringComparison.OrdinalIgnoreCase) && email != "");

	static (int, string, string) AuthResponse(JsonObject user, string token, string note)
	{
		return Json(200, new JsonObject
		{
			["user_id"] = (string)user["user_id"], ["user_name"] = (string)user["user_name"], ["user_email"] = (string)user["user_email"],
			["jwt"] = token, ["exp"] = DateTime.UtcNow.AddDays(30).ToString("o"),
		}, note);
	}

	static (int, string, string) CreateUser(string email, string password, string note)
	{
		if (!email.Contains('@') || password == "") return Error(400, "an email and a password are required", note);
		if (FindByEmail(email) != null) return Error(409, "email already registered", note);
		JsonObject user = NewUser();
		string token = IssueToken(user);
		user["user_email"] = email;
		user["user_name"] = email.Split('@')[0];
		SetPassword(user, password);
		Save(user);
		return AuthResponse(user, token, note + " " + user["user_id"]);
	}

	static (int, string, string) AuthUser(string email, string password, string note)
	{
		JsonObject user = FindByEmail(email);
		if (user == null || Hash((string)user["password_salt"], password) != (string)user["password_hash"]) return Error(403, "invalid email or password", note);
		string token = IssueToken(user);
		Save(user);
		return AuthResponse(user, token, note + " " + user["user_id"]);
	}

	static (int, string, string) ChangeCredentials(JsonObject user, string jwt, string new_email, string new_password, string note)
	{
		if (new_email != "")
		{
			if (!new_email.Contains('@')) return Error(400, "invalid email", note);
			JsonObject other = FindByEmail(new_email);
			if (other != null && other != user) return Error(409, "email already registered", note);
			user["user_email"] = new_email;
			user["user_name"] = new_email.Split('@')[0];
		}
		if (new_password != "") SetPassword(user, new_password);
		Save(user);
		return AuthResponse(user, jwt, note);
	}

	// ---- cloud saves: "{}" (or empty) reads the stored prefs; anything else replaces them. The reply is the stored JSON.
	static (int, string, string) Sync(JsonObject user, string sync_data, string note)
	{
		JsonNode incoming = null;
		try { incoming = sync_data.Trim() == "" ? new JsonObject() : JsonNode.Parse(sync_data); } catch (Exception) { }
		if (incoming is not JsonObject incoming_object) return Error(400, "sync_data is not a JSON object", note);
		if (incoming_object.Count > 0)
		{
			user["prefs"] = incoming_object;
			Save(user);
			note += " stored " + incoming_object.Count + " keys";
		}
		return (200, user["prefs"].ToJsonString(), note);
	}

	// ---- inventory

	static JsonNode ReadConfigJson(string key)
	{
		string file = Server.ConfigFile(key);
		try { return file == null ? null : JsonNode.Parse(File.ReadAllText(file)); } catch (Exception) { return null; }
	}

	static JsonObject ServerSettings() => ReadConfigJson("calmetec_server.json") as JsonObject ?? new JsonObject();
	static JsonArray Products() => ServerSettings()["available_products"] as JsonArray ?? new JsonArray();
	static string NewCardKey() => "card_" + Convert.ToHexString(RandomNumberGenerator.GetBytes(6)).ToLowerInvariant();

	// One Deck per character of the game's `characters` sheet, started from its initial_data ({"deck":{...}} or {"owned_cards":[...]}).
	static void EnsureDecks(JsonObject user, string game_id)
	{
		string spreadsheet_id = (string)ReadConfigJson("game_metadata.json")?[game_id]?["spreadsheet_id"];
		JsonArray rows = ReadConfigJson(spreadsheet_id + "-characters.json")?["v"] as JsonArray;
		if (spreadsheet_id == null || rows == null || rows.Count < 5) return;
		List<string> headers = rows[3].AsArray().Select(c => c?.ToString() ?? "").ToList();
		int initial_column = headers.IndexOf("initial_data");
		JsonObject decks = user["inventory"]["character_inventories"].AsObject();
		bool changed = false;
		foreach (JsonNode row in rows.Skip(4))
		{
			var cells = row.AsArray();
			string id = cells.Count > 0 ? (cells[0]?.ToString() ?? "").Trim() : "";
			if (id == "" || decks.ContainsKey(id)) continue;
			var deck = new JsonObject();
			JsonNode initial = null;
			try { initial = initial_column >= 0 && initial_column < cells.Count ? JsonNode.Parse(cells[initial_column]?.ToString() ?? "") : null; } catch (Exception) { }
			if (initial?["deck"] is JsonObject start_deck) deck = start_deck.DeepClone().AsObject();
			if (initial?["owned_cards"] is JsonArray owned)
			{
				foreach (JsonNode card in owned) deck[NewCardKey()] = card.DeepClone();
			}
			decks[id] = new JsonObject { ["deck"] = deck };
			changed = true;
		}
		if (changed) Save(user);
	}

	// Card types the server knows: card_type_data.json from config, else the newest one uploaded to S3 under <game_id>/.
	static List<string> CardTypes(string game_id)
	{
		string file = Server.ConfigFile("card_type_data.json");
		string s3_root = Path.Combine(Server.data_dir, "s3");
		if (file == null && Directory.Exists(s3_root))
		{
			file = Directory.GetDirectories(s3_root).Select(b => Path.Combine(b, game_id, "card_type_data.json")).Where(File.Exists)
				.OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault();
		}
		try { return (JsonNode.Parse(File.ReadAllText(file))["card_types"] as JsonObject)?.Select(kv => kv.Key).ToList() ?? new List<string>(); }
		catch (Exception) { return new List<string>(); }
	}

	static (int, string, string) GachaPull(JsonObject user, string game_id, string character_id, string note)
	{
		EnsureDecks(user, game_id);
		JsonObject settings = ServerSettings();
		int cost = (int?)settings["gacha_pull_cost"] ?? 100;
		int count = (int?)settings["gacha_cards_per_pull"] ?? 8;
		int currency = (int)user["inventory"]["premium_currency"];
		if (currency < cost)
		{
			return Json(402, new JsonObject { ["status"] = "insufficient_premium_currency", ["premium_currency"] = currency, ["cost"] = cost, ["new_cards"] = new JsonObject() }, note + " refused");
		}
		List<string> types = CardTypes(game_id);
		if (types.Count == 0) return Error(503, "no card types known", note);
		JsonObject decks = user["inventory"]["character_inventories"].AsObject();
		if (decks[character_id] is not JsonObject) decks[character_id] = new JsonObject { ["deck"] = new JsonObject() };
		JsonObject deck = decks[character_id]["deck"].AsObject();
		var new_cards = new JsonObject();
		for (int i = 0; i < count; i++)
		{
			var card = new JsonObject { ["card_type_id"] = types[Random.Shared.Next(types.Count)], ["grade"] = 1, ["exp"] = 0 };
			string key = NewCardKey();
			deck[key] = card;
			new_cards[key] = card.DeepClone();
		}
		user["inventory"]["premium_currency"] = currency - cost;
		Save(user);
		return Json(200, new JsonObject { ["status"] = "success", ["new_cards"] = new_cards, ["premium_currency"] = currency - cost }, note + " -" + cost);
	}

	public static (int, string, string) SetPremiumCurrency(JsonNode request)
	{
		lock (state_lock)
		{
			string user_id = request == null ? "" : Str(request, "user_id");
			if (!users.TryGetValue(user_id, out JsonObject user)) return Error(404, "unknown user_id", "set_premium_currency");
			if (!int.TryParse(Str(request, "amount"), out int amount) || amount < 0) return Error(400, "amount must be a non-negative integer", "set_premium_currency");
			user["inventory"]["premium_currency"] = amount;
			Save(user);
			return Json(200, new JsonObject { ["user_id"] = user_id, ["premium_currency"] = amount }, "set_premium_currency " + user_id + "=" + amount);
		}
	}

	// ---- payments: intents are recorded but never succeed.

	static (int, string, string) PaymentIntent(JsonObject user, string deal_id, string note)
	{
		JsonNode product = Products().FirstOrDefault(p => p?["deal_id"]?.ToString() == deal_id);
		if (product == null) return Error(404, "unknown deal_id [" + deal_id + "]", note);
		string id = "pi_" + Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant();
		var intent = new JsonObject
		{
			["id"] = id, ["object"] = "payment_intent", ["client_secret"] = id + "_secret_" + Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant(),
			["amount"] = int.Parse(product["price_usa_cents"].ToString()), ["currency"] = "usd", ["status"] = "requires_payment_method",
			["deal_id"] = int.Parse(deal_id), ["price_id"] = product["price_id"].ToString(), ["premium_currency_acquired"] = product["premium_currency_acquired"].ToString(),
			["user_id"] = (string)user["user_id"], ["publishable_key"] = "pk_standin", ["created"] = DateTime.UtcNow.ToString("o"),
		};
		File.WriteAllText(Path.Combine(intents_dir, id + ".json"), intent.ToJsonString());
		return Json(200, intent, note + " " + id);
	}

	// api.stripe.com/v1/payment_intents/<id>[/confirm]: reads an intent; confirming is always declined.
	public static (int, string, string) Stripe(string method, string rest)
	{
		lock (state_lock)
		{
			string[] parts = rest.Split('/');
			string file = parts.Length >= 3 && parts[0] == "v1" && parts[1] == "payment_intents" && Regex.IsMatch(parts[2], "^pi_[0-9a-z]+$")
				? Path.Combine(intents_dir, parts[2] + ".json") : null;
			if (file == null || !File.Exists(file))
			{
				return Json(404, new JsonObject { ["error"] = new JsonObject { ["type"] = "invalid_request_error", ["code"] = "resource_missing", ["message"] = "No such payment_intent" } }, "stripe");
			}
			JsonObject intent = JsonNode.Parse(File.ReadAllText(file)).AsObject();
			if (parts.Length == 3 && method == "GET") return Json(200, intent, "stripe " + intent["status"]);
			// Here confirming always declines and leaves the intent at requires_payment_method,
			// whereas Stripe would attempt the charge and can succeed.
			if (parts.Length == 4 && parts[3] == "confirm" && method == "POST")
			{
				var decline = new JsonObject { ["type"] = "card_error", ["code"] = "card_declined", ["message"] = "Payments are disabled on this server." };
				intent["status"] = "requires_payment_method";
				intent["last_payment_error"] = decline.DeepClone();
				File.WriteAllText(file, intent.ToJsonString());
				decline["payment_intent"] = intent.DeepClone();
				return Json(402, new JsonObject { ["error"] = decline }, "stripe declined");
			}
			return Json(405, new JsonObject { ["error"] = new JsonObject { ["type"] = "invalid_request_error", ["message"] = "unsupported" } }, "stripe");
		}
	}

	// ---- high scores: every account ranked by the total of its "char<N>-exp" save values.
	static (int, string, string) HighScores(string note)
	{
		var table = users.Values.Select(u => new
		{
			user = u,
			score = u["prefs"].AsObject().Where(kv => Regex.IsMatch(kv.Key, "^char[0-9]+-exp$"))
				.Sum(kv => double.TryParse(kv.Value?.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double v) ? v : 0),
		}).OrderByDescending(e => e.score).ThenBy(e => (string)e.user["user_id"]).Take(10).ToList();
		var scores = new JsonArray();
		for (int i = 0; i < table.Count; i++)
		{
			scores.Add(new JsonObject { ["rank"] = i + 1, ["user_id"] = (string)table[i].user["user_id"], ["user_name"] = (string)table[i].user["user_name"], ["score"] = table[i].score });
		}
		return Json(200, new JsonObject { ["status"] = "ok", ["generated"] = DateTime.UtcNow.ToString("o"), ["high_scores"] = scores }, note);
	}
}

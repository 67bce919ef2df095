/*
 * JSON message shapes for the CalmeTec API. Every request derives from CalmeTecHTTPRequest, whose
 * shared fields ArborWeb.RequestCalmeTec fills before serializing the whole object, so each public
 * field of a subclass becomes part of the body. Each subclass reports through NeedsAuth whether it
 * expects an authorized user, which RequestCalmeTec checks. Each subclass also returns its own
 * fields as string pairs from GetParameters. The response classes are the shapes that replies are
 * read into.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public abstract class CalmeTecHTTPRequest
{
	/// <summary>
	/// RequestCalmeTec always overwrites type and timestamp. game_id and jwt keep this placeholder
	/// when no project code or token exists.
	/// </summary>
	public string type = "???";

	public string game_id = "???";

	public string jwt = "???";
	public string timestamp = "???";

	/// <summary>
	/// Returns the subclass's own fields as string pairs; the base fields are not included.
	/// </summary>
	public abstract Dictionary<string, string> GetParameters();
	/// <summary>
	/// When this is true and no authorization exists, RequestCalmeTec logs an error but still sends
	/// the request.
	/// </summary>
	public abstract bool NeedsAuth();
}

/// <summary>
/// An empty base for reply types.
/// </summary>
[System.Serializable]
public abstract class CalmeTecResponse
{

}

/// <summary>
/// Has no fields beyond the base ones. ArborWeb.IsConnectedToInternet sends it as its reachability
/// probe.
/// </summary>
[System.Serializable]
public class CalmeTecPingRequest : CalmeTecHTTPRequest
{
	public override Dictionary<string, string> GetParameters()
	{
		return new Dictionary<string, string>{};
	}

	public override bool NeedsAuth()
	{
		return false;
	}
}

[System.Serializable]
public class CalmeTecSyncRequest : CalmeTecHTTPRequest
{
	public string sync_data = "";

	public CalmeTecSyncRequest(string _sync_data)
	{
		sync_data = _sync_data;
	}

	public override Dictionary<string, string> GetParameters()
	{
		return new Dictionary<string, string>{{"sync_data", sync_data}};
	}

	public override bool NeedsAuth()
	{
		return true;
	}
}

[System.Serializable]
public class CalmeTecCreateUserRequest : CalmeTecHTTPRequest
{
	public string email = "";
	public string password = "";

	public CalmeTecCreateUserRequest(string _email, string _password)
	{
		email = _email;
		password = _password;
	}

	public override Dictionary<string, string> GetParameters()
	{
		// The keys here differ from the serialized field names: user_email and user_password
		// against email and password.
		return new Dictionary<string, string>{{"user_email", email}, {"user_password", password}};
	}

	public override bool NeedsAuth()
	{
		return false;
	}
}

[System.Serializable]
public class CalmeTecAuthUserRequest : CalmeTecHTTPRequest
{
	public string email = "";
	public string password = "";

	public CalmeTecAuthUserRequest(string _email, string _password)
	{
		email = _email;
		password = _password;
	}

	public override Dictionary<string, string> GetParameters()
	{
		return new Dictionary<string, string>{{"user_email", email}, {"user_password", password}};
	}

	public override bool NeedsAuth()
	{
		return false;
	}
}

[System.Serializable]
public class CalmeTecChangeUserCredentialsRequest : CalmeTecHTTPRequest
{
	public string new_email = "";
	public string new_password = "";

	public CalmeTecChangeUserCredentialsRequest(string _email, string _password)
	{
		new_email = _email;
		new_password = _password;
	}

	public override Dictionary<string, string> GetParameters()
	{
		// Keys match the serialized field names, unlike the create and auth requests.
		return new Dictionary<string, string>{{"new_email", new_email}, {"new_password", new_password}};
	}

	public override bool NeedsAuth()
	{
		return true;
	}
}

[System.Serializable]
public class CalmeTecAuthUserResponse : CalmeTecResponse
{
	public string user_id;
	public string user_name;
	public string user_email;
	public string jwt;
	public string exp;
}

[System.Serializable]
public class CalmeTecStripePaymentIntentRequest : CalmeTecHTTPRequest
{
	public int deal_id = -1;

	public CalmeTecStripePaymentIntentRequest(int _deal_id)
	{
		deal_id = _deal_id;
	}

	public override Dictionary<string, string> GetParameters()
	{
		// The id is sent as its decimal string; 12 becomes "12".
		return new Dictionary<string, string>{{"deal_id", deal_id.ToString()}};
	}

	public override bool NeedsAuth()
	{
		return true;
	}
}

[System.Serializable]
public class CalmeTecGetInventoryRequest : CalmeTecHTTPRequest
{
	public override Dictionary<string, string> GetParameters()
	{
		return new Dictionary<string, string>{};
	}

	public override bool NeedsAuth()
	{
		return true;
	}
}

[System.Serializable]
public class CalmeTecGetInventoryResponse : CalmeTecResponse
{
	public string pk;
	public UserInventory inventory;
	public string timestamp;

	public CalmeTecGetInventoryResponse(string _pk, UserInventory _inventory, string _timestamp)
	{
		pk = _pk;
		inventory = _inventory;
		timestamp = _timestamp;
	}
}

[System.Serializable]
public class CalmeTecStripeProductListingRequest : CalmeTecHTTPRequest
{
	public override Dictionary<string, string> GetParameters()
	{
		return new Dictionary<string, string>{};
	}

	public override bool NeedsAuth()
	{
		return false;
	}
}

[System.Serializable]
public class CalmeTecGachaPullRequest : CalmeTecHTTPRequest
{
	public override Dictionary<string, string> GetParameters()
	{
		return new Dictionary<string, string>{{"id", character_id.ToString()}};
	}

	public override bool NeedsAuth()
	{
		return true;
	}

	/// <summary>
	/// Declared after the methods but serialized like any other public field. It stays -1 until the
	/// constructor sets it.
	/// </summary>
	public int character_id = -1;
	public CalmeTecGachaPullRequest(int _character_id)
	{
		character_id = _character_id;
	}
}

/// <summary>
/// Not derived from CalmeTecResponse. new_cards starts empty, so a reply that lacks the field
/// leaves an empty dictionary rather than null.
/// </summary>
[System.Serializable]
public class CalmeTecGachaPullResponse
{
	public string status;
	public Dictionary<string, CardInfo> new_cards = new Dictionary<string, CardInfo>{};
}

[System.Serializable]
public class CalmeTecHighScoresGenerationRequest : CalmeTecHTTPRequest
{
	public override Dictionary<string, string> GetParameters()
	{
		return new Dictionary<string, string>{{"secret", "???"}};
	}

	public override bool NeedsAuth()
	{
		return false;
	}
}

/*
 * Exposes one entity's data to Lua. Reads and writes go to the wrapped EntityInfo, with numbers
 * stored as strings, and interrupt registration is forwarded to EntityInfo's static methods keyed
 * by this entity's key.
 */
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.Scripting;

[Preserve]
[MoonSharpUserData]
public class HasDataLuaProxy {
	private EntityInfo d;

	public void SetDatum(string key, string value) {
		d.SetDatum(key, value);
	}

	public void SetDatum(string key, float value) {
		if(key == "hp") {
			ArborDebug.Log("SETTING HP: " + key + " " + value + " on entity " + d.GetEntityKey());
		}
		// Invariant culture keeps the decimal point fixed, so 1.5 is stored as "1.5" on any locale
		// and GetDatumFloat can parse it back.
		d.SetDatum(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
	}

	public string GetDatumString(string key) {
		return d.GetDatumString(key);
	}

	public float GetDatumFloat(string key) {
		// float.Parse throws when the stored string is not numeric.
		return float.Parse(d.GetDatumString(key), System.Globalization.CultureInfo.InvariantCulture);
	}

	public string GetDatum(string key) {
		return GetDatumString(key);
	}

	public void RegisterSetterInterrupt(string datum_key, ScriptFunctionDelegate interrupt) {
		// Registered against this entity's key and the datum key; the Unregister methods below
		// take the same pair.
		EntityInfo.RegisterSetValueInterrupt(d.GetEntityKey(), datum_key, interrupt);
	}

	public void RegisterGetterInterrupt(string datum_key, ScriptFunctionDelegate interrupt) {
		EntityInfo.RegisterGetValueInterrupt(d.GetEntityKey(), datum_key, interrupt);
	}

	public void UnregisterSetterInterrupt(string datum_key, ScriptFunctionDelegate interrupt) {
		EntityInfo.UnregisterSetValueInterrupt(d.GetEntityKey(), datum_key, interrupt);
	}

	public void UnregisterGetterInterrupt(string datum_key, ScriptFunctionDelegate interrupt) {
		EntityInfo.UnregisterGetValueInterrupt(d.GetEntityKey(), datum_key, interrupt);
	}

	public HasDataLuaProxy(EntityInfo _d) {
		d = _d;
	}
}

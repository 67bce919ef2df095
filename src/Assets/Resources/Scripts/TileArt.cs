using UnityEngine;

public static class TileArt
{
	const string sheet_name = "db_tile_art";

	// Null until the config is loaded, or when the game has no tile art sheet.
	public static Sprite GetTile(string id)
	{
		if (!ArborConfig.IsInitialized() || id == null || id == "") {
			return null;
		}
		if (ArborSheet.Get(sheet_name) == null) {
			ArborDebug.LogError("[TileArt] No [" + sheet_name + "] sheet for tile art [" + id + "]");
			return null;
		}
		return ArborConfig.DBSprite(id, sheet_name);
	}
}

/// <summary>Where center text shows: the middle of the screen, or low in the centre.</summary>
public enum CenterTextLocation
{
	CENTER,
	LOWER_CENTER
}

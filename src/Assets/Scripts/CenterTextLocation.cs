/// <summary>
/// Where centred text is placed: the middle or the lower middle.
/// </summary>
public enum CenterTextLocation
{
	CENTER,
	LOWER_CENTER
}

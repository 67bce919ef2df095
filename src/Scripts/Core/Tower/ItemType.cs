/// <summary>
/// A named item id constant, for use instead of a bare number.
/// </summary>
public static class ItemType
{
	public const int DOLLAR = 7;
}

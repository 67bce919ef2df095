// Item ids the code names; item 7 is the currency.
public static class ItemType
{
	public const int DOLLAR = 7;
}

/// <summary>
/// Holds the deck of cards a requirement asks for; ReqView lists it.
/// </summary>
public class InventoryRequirementsInfo
{
	public Deck required_resources;
}

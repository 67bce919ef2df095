/// <summary>
/// What an action (e.g. a rank-up) costs: the cards it needs.
/// </summary>
public class InventoryRequirementsInfo
{
	public Deck required_resources;
}

/// <summary>
/// Shows the credits as a notification on its own menu stack, and does nothing if that stack is
/// already open. With no credits string, it shows the product name and version instead. Hiding the
/// credits closes the stack.
/// </summary>
public static class CreditsPanel
{
	const string stack_name = "credits";

	public static void SetVisible(bool visible)
	{
		if (!visible)
		{
			ArborUIManager.CloseMenuStack(stack_name);
			return;
		}
		if (ArborUIManager.NumMenusInStack(stack_name) > 0)
		{
			return;
		}
		string credits_text = ArborConfig.DB("credits_text", "db_strings");
		if (string.IsNullOrEmpty(credits_text))
		{
			credits_text = UnityEngine.Application.productName + " " + UnityEngine.Application.version;
		}
		ArborUIManager.SimpleNotification(credits_text, "Credits", true, stack_name);
	}
}

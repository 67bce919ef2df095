/// <summary>
/// Dialogue progresses either on a click or automatically.
/// </summary>
public enum DialogueProgressionMode {
	CLICK,
	AUTOMATIC
}

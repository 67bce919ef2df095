/// <summary>
/// Three places where dialogue progression shows: bubble, center, lower center.
/// </summary>
public enum DialogueProgressionLocation {
	CHARACTER_BUBBLE,
	CENTER,
	LOWER_CENTER
}

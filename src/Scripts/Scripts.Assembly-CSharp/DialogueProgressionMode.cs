// How a dialogue line moves on in CharacterStatusCanvas: on a click, or by itself.
public enum DialogueProgressionMode {
	CLICK,
	AUTOMATIC
}

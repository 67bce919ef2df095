// Where CharacterStatusCanvas shows a dialogue line: in the speaker's bubble, or as centre text.
public enum DialogueProgressionLocation {
	CHARACTER_BUBBLE,
	CENTER,
	LOWER_CENTER
}

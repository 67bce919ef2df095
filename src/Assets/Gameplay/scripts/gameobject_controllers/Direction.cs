// The way a unit's sprite was last bumped to face (UnitCharacterVisuals).
public enum Direction {
	NEITHER,
	LEFT,
	RIGHT
}

/// <summary>
/// A horizontal direction, with NEITHER for no side.
/// </summary>
public enum Direction {
	NEITHER,
	LEFT,
	RIGHT
}

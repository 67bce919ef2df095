/// <summary>
/// The phases of play, from before launch through results and base.
/// </summary>
public enum GameplayState {
	PRELAUNCH,
	INTRO,
	GAMEPLAY,
	OUTRO,
	CYCLE_RESULTS,
	BASE
}

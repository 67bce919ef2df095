// The phase of the gameplay scene run by GameplayManager; PRELAUNCH until a stage's intro starts.
public enum GameplayState {
	PRELAUNCH,
	INTRO,
	GAMEPLAY,
	OUTRO,
	CYCLE_RESULTS,
	BASE
}

// Where WaveManager is in a stage's wave sets.
public enum WAVE_MANAGER_STATE {
	PREMATCH,
	DURING_MATCH,
	WAVES_FINISHED
}

/// <summary>
/// A plain holder for a level and its experience totals and thresholds.
/// </summary>
public class LevelStatus {
	public int lvl;
	public int remaining_exp;
	public int total_exp;
	public int required_additional_exp_for_next_levelup;
	public int total_required_exp_for_levelup;
}

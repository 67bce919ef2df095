using System.Collections.Generic;

// A unit part that takes its sprites from the unit's "unit_gameplay_aesthetics" row (see Unit.Create).
public interface IRequiresAestheticData {
	void SetNewAesthetics(Dictionary<string, string> data, string starting_sprite);
}

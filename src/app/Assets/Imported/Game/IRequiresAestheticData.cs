/*
 * Receives aesthetic key/value data plus a starting sprite string.
 */
using System.Collections.Generic;

public interface IRequiresAestheticData {
	void SetNewAesthetics(Dictionary<string, string> data, string starting_sprite);
}

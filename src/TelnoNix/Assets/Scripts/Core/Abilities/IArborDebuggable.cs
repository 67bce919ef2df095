using System.Collections.Generic;

// Something whose parts can be listed for debugging.
public interface IArborDebuggable
{
	List<IArborDebuggable> GetChildren();
}

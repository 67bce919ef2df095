/*
 * Lets an object expose child debuggables, forming a walkable tree.
 */
using System.Collections.Generic;

public interface IArborDebuggable
{
	List<IArborDebuggable> GetChildren();
}

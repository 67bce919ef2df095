using System.Collections.Generic;

public interface IGridItem
{
	bool IsGridCellFilled(int x, int y);
}

// A node of a graph that ArborPath searches breadth-first.
public interface IGridItem2
{
	List<IGridItem2> GetNeighbors();
	void Visit();
}

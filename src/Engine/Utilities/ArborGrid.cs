using System.Collections.Generic;
using UnityEngine;

public class ArborGrid<IGridItem> where IGridItem : class {
    // Maps x (column) -> y (row) 
    private Dictionary<int, Dictionary<int, IGridItem>> _grid = new Dictionary<int, Dictionary<int, IGridItem>>(); 
    private int _num_items = 0;

    public void SetCell(IGridItem val, int x, int y) {
        // Insert x
        if (!_grid.ContainsKey(x)) {
            _grid.Add(x, new Dictionary<int, IGridItem>());
        }

        // In case of a null value：　The starting value is null (perhaps it accesses null data), 
        // but at the moment it's a valid index with a valid hashset.
        if (!_grid[x].ContainsKey(y) || _grid[x][y] == null) {
            if (val != null) {
                _num_items++;
            }
        }

        // In case of a null value : Still accessing a null value, but this time the set values is null and the 
        // index was already added
        if (_grid[x].ContainsKey(y) && _grid[x][y] != null && val == null) {
            // The case where it now ISN'T considered an item...
            _num_items--;
        }

        _grid[x][y] = val;
    }

    public void Clear() {
        _grid.Clear();
        _num_items = 0;
    }

    public void RemoveCell(int x, int y) {
        if (!_grid.ContainsKey(x)) { // Item doesn't exist
            return;
        }
        if (!_grid[x].ContainsKey(y)) {
            return;
        }

        if (_grid[x][y] != null) {
            _num_items--;
        }
        _grid[x].Remove(y);
        if (_grid[x].Count <= 0) {
            _grid.Remove(x);
        }
    }

    public IGridItem GetCell(int x, int y) {
        Dictionary<int, IGridItem> row_dict = null;
        IGridItem cell_val = default(IGridItem);
        _grid.TryGetValue(x, out row_dict);
        if (row_dict != null) {
            row_dict.TryGetValue(y, out cell_val);
        }
        return cell_val;
    }

    public bool CellNotEmpty(int x, int y) {
        return _grid.ContainsKey(x) && _grid[x].ContainsKey(y) && _grid[x][y] != null;
    }

    public HashSet<IGridItem> GetItemsInGrid() {
        HashSet<IGridItem> set = new HashSet<IGridItem>();
        foreach (int x in _grid.Keys) {
            foreach (int y in _grid[x].Keys) {
                if (_grid[x][y] != null) {
                    set.Add(_grid[x][y]);
                }
            }
        }
        return set;
    }

    public override string ToString() {
        string str = "";
        int len = _grid.Count;

        int min_x = int.MaxValue;
        int max_x = int.MinValue;

        // Figure out the range of x
        foreach (int x in _grid.Keys) {
            if (x > max_x) {
                max_x = x;
            }
            if (x < min_x) {
                min_x = x;
            }
        }

        // Calculate the range of y
        int min_y = int.MaxValue;
        int max_y = int.MinValue;
        foreach (int x in _grid.Keys) {
            foreach (int y in _grid[x].Keys) {
                if (y > max_y) {
                    max_y = y;
                }
                if (y < min_y) {
                    min_y = y;
                }
            }
        }

        for (int y = max_y; y >= min_y; y--) {
            for (int x = min_x; x <= max_x; x++) {
                if (_grid.ContainsKey(x) && _grid[x].ContainsKey(y) && _grid[x][y] != null) {
                    str += _grid[x][y].ToString();
                } else {
                    str += "0";
                }
            }
            str += "\n";
        }
        return str;
    }

    public int NumberOfItems() {
        return _num_items;
    }

    public int SpaceAllocated() {
        // First dimension is just dictionary...
        int count = 0;
        foreach (int key in _grid.Keys) {
            count += _grid[key].Count;
        }
        return count;
    }
}

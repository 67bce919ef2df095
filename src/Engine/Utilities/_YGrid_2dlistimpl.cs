using System.Collections.Generic;
using UnityEngine;

public class _YGrid_2dlistimpl<T> where T : struct {
    private List<List<T?>> _grid = new List<List<T?>>();
    private int _origin_x = 0; // For grid coordinates that are negative
    private int _origin_y = 0; // For grid coordinates that are negative
    private int _num_items = 0;

    public void SetCell(T? val, int x, int y) {
        x = x + _origin_x;
        y = y + _origin_y;
        while (x >= _grid.Count) {
            _grid.Add(new List<T?>());
        }

        for (; x < 0; x += 1) {
            _grid.Insert(0, new List<T?>());
            _origin_x += 1;
        }

        while (y >= _grid[x].Count) {
            for (int i = 0; i < _grid.Count; i++) {
                _grid[i].Add(default(T?));
            }
        }

        for (; y < 0; y++) {
            for (int i = 0; i < _grid.Count; i++) {
                _grid[i].Insert(0, default(T?));
            }
            _origin_y += 1;
        }

        T? existing_value = _grid[x][y];
        // Existing empty value - adding item
        if (existing_value == null) {
            if (val != null) {
                _num_items += 1;
            }
        }
        else { // There's a value there already
            if (val == null) {
                _num_items -= 1;
            }
        }
        
        _grid[x][y] = val;
    }

    public void Clear() {
        _grid.Clear();
        _num_items = 0;
    }

    public T? GetCell(int x, int y, bool get_raw_grid_coordinate = false) {
        if (!get_raw_grid_coordinate) {
            x += _origin_x;
            y += _origin_y;
        }

        if (x >= _grid.Count) {
            return null;
        }
        if (x < 0) {
            return null;
        }
        // NOTE: during generation, only certain parts, like x=0 are done. Therefore, something like GetCell(1, 18)
        // will cause an IndexOutOfBounds
        //
        if (y >= _grid[x].Count) {
            return null;
        }
        if (y < 0) {
            return null;
        }

        return _grid[x][y];
    }

    public override string ToString() {
        string str = "";
        int len = _grid.Count;
        ArborDebug.Log("WIDTH: " + len);

        // The issue here that arises is that in this 2D data structure (List<List<T>>), a list may have a different 
        // count then another item within it, so we'll need to iterate nested lists to get the max here
        //
        int max_list_length = 0;
        for (int i = 0; i < _grid.Count; i++) {
            if (_grid[i].Count > max_list_length) {
                max_list_length = _grid[i].Count;
            }
        }


        for (int y = max_list_length-1; y > -1; y--) {
            for (int x = 0; x < len; x++) {
                // Wait, each nested list may have a different length so we can't just use _grid[x].Count, we'll need
                // to compute this differently
                //
                str += GetCell(x, y, get_raw_grid_coordinate:true /* Already done. Don't need to again */ );
            }
            str += "\n";
        }
        return str;
    }

    public int NumberOfItems() {
        return _num_items;
    }

    public int SpaceAllocated() {
        int allocated = 0;

        int len = _grid.Count;
        ArborDebug.Log("WIDTH: " + len);

        // The issue here that arises is that in this 2D data structure (List<List<T>>), a list may have a different 
        // count then another item within it, so we'll need to iterate nested lists to get the max here
        //
        int max_list_length = 0;
        for (int i = 0; i < _grid.Count; i++) {
            if (_grid[i].Count > max_list_length) {
                max_list_length = _grid[i].Count;
            }
        }


        for (int y = max_list_length-1; y > -1; y--) {
            for (int x = 0; x < len; x++) {
                // Wait, each nested list may have a different length so we can't just use _grid[x].Count, we'll need
                // to compute this differently
                //
                allocated += 1;
            }
        }
        return allocated;
    }
}

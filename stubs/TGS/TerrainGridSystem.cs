// Stand-in for Terrain Grid System (Kronnect, namespace TGS): a box grid of rowCount x columnCount cells
// laid over the rectangle gridCenter +- gridScale/2 (world units, offset by the component's position),
// row 0 at the bottom, index = row * columnCount + column; cell tags, colours, position <-> cell look-ups,
// neighbours within a number of 4-way steps, and territories. Drawing is not done; Redraw only builds the
// cells and the "Cells"/"Surfaces" child objects TGS makes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TGS
{
    public class Cell
    {
        public int index;
        public int row, column;
        public int tag;
        public Vector2 center;
        public Color color = Color.clear;
    }

    public class Territory
    {
        public string name;
        public List<Cell> cells = new List<Cell>();
        public Color frontierColor = Color.white;
        public bool borderVisible = true;
    }

    public class TerrainGridSystem : MonoBehaviour
    {
        static TerrainGridSystem _instance;

        /// <summary>The grid in the scene.</summary>
        public static TerrainGridSystem instance
        {
            get
            {
                if (_instance == null) _instance = FindObjectOfType<TerrainGridSystem>();
                return _instance;
            }
        }

        public int rowCount = 8;
        public int columnCount = 8;
        public Vector2 gridScale = Vector2.one;
        public Vector2 gridCenter = Vector2.zero;
        public bool showCells = true;
        public bool showTerritories;
        public float territoryFrontiersThickness = 1f;

        [NonSerialized] public List<Cell> cells;
        [NonSerialized] public List<Territory> territories = new List<Territory>();

        public void Init() { Redraw(); }

        /// <summary>Rebuilds the cells for the current size and dimensions (tags reset to 0).</summary>
        public void Redraw()
        {
            int rows = Math.Max(1, rowCount), cols = Math.Max(1, columnCount);
            cells = new List<Cell>(rows * cols);
            Vector2 cell = new Vector2(gridScale.x / cols, gridScale.y / rows);
            Vector2 origin = gridCenter - gridScale * 0.5f;
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                    cells.Add(new Cell { index = r * cols + c, row = r, column = c, center = origin + new Vector2((c + 0.5f) * cell.x, (r + 0.5f) * cell.y) });
            EnsureChild("Cells");
            EnsureChild("Surfaces");
        }

        void EnsureChild(string childName)
        {
            if (transform.Find(childName) != null) return;
            var go = new GameObject(childName);
            go.transform.SetParent(transform, false);
        }

        Vector2 Local(Vector3 position, bool worldSpace) => worldSpace ? (Vector2)(position - transform.position) : (Vector2)position;

        public Cell CellGetAtPosition(Vector3 position, bool worldSpace = false)
        {
            if (cells == null) return null;
            int rows = Math.Max(1, rowCount), cols = Math.Max(1, columnCount);
            Vector2 p = Local(position, worldSpace) - (gridCenter - gridScale * 0.5f);
            if (gridScale.x <= 0 || gridScale.y <= 0) return null;
            int c = (int)Math.Floor(p.x / (gridScale.x / cols));
            int r = (int)Math.Floor(p.y / (gridScale.y / rows));
            if (c < 0 || r < 0 || c >= cols || r >= rows) return null;
            int i = r * cols + c;
            return i < cells.Count ? cells[i] : null;
        }

        public Cell CellGetAtWorldPosition(Vector3 position) => CellGetAtPosition(position, true);

        public Vector3 CellGetPosition(Cell cell, bool worldSpace = false)
        {
            if (cell == null) return Vector3.zero;
            Vector3 local = cell.center;
            return worldSpace ? transform.position + local : local;
        }

        bool Valid(int cellIndex) => cells != null && cellIndex >= 0 && cellIndex < cells.Count;

        public int CellGetTag(int cellIndex) => Valid(cellIndex) ? cells[cellIndex].tag : 0;
        public void CellSetColor(int cellIndex, Color color) { if (Valid(cellIndex)) cells[cellIndex].color = color; }
        public void CellClear(int cellIndex) { if (Valid(cellIndex)) cells[cellIndex].color = Color.clear; }

        /// <summary>Indices of the cells minSteps..maxSteps 4-way steps away (the cell itself left out).</summary>
        public List<int> CellGetNeighboursWithinRange(int cellIndex, int minSteps, int maxSteps)
        {
            var list = new List<int>();
            if (!Valid(cellIndex)) return list;
            var o = cells[cellIndex];
            foreach (var cell in cells)
            {
                int d = Math.Abs(cell.row - o.row) + Math.Abs(cell.column - o.column);
                if (d > 0 && d >= minSteps && d <= maxSteps) list.Add(cell.index);
            }
            return list;
        }

        public Territory TerritoryCreate(List<int> cellIndices)
        {
            var t = new Territory();
            if (cellIndices != null)
                foreach (var i in cellIndices) if (Valid(i)) t.cells.Add(cells[i]);
            territories.Add(t);
            return t;
        }

        public void TerritoryDestroyAll() { territories.Clear(); }
    }
}

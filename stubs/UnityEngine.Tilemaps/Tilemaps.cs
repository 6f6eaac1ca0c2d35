// Stands in for Unity's grid and tilemap types (UnityEngine.GridLayout, Grid; UnityEngine.Tilemaps:
// Tilemap, TileBase, Tile, TilemapRenderer, TilemapCollider2D): tiles kept by cell position, bounds
// tracked, cell <-> world conversion through the grid's cell size and the transform; the collider is
// the union of the cells whose tile has a collider.
using System.Collections.Generic;
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    public abstract class GridLayout : Behaviour
    {
        internal virtual Vector3 CellSizeInternal => Vector3.one;
        public Vector3 cellSize => CellSizeInternal;

        private Vector3Int LocalToCell(Vector3 localPosition)
        {
            var s = cellSize;
            return new Vector3Int(Mathf.FloorToInt(localPosition.x / s.x), Mathf.FloorToInt(localPosition.y / s.y), s.z != 0 ? Mathf.FloorToInt(localPosition.z / s.z) : 0);
        }
        private Vector3 CellToLocal(Vector3Int cell) => Vector3.Scale(new Vector3(cell.x, cell.y, cell.z), cellSize);
        public Vector3Int WorldToCell(Vector3 worldPosition) => LocalToCell(transform.InverseTransformPoint(worldPosition));
        /// <summary>
        /// The center is always half a cell in x and y. Unity's Tilemap offsets cell centers by its
        /// tileAnchor, which defaults to the same (0.5, 0.5, 0) but can be changed; this stub has
        /// no anchor.
        /// </summary>
        private Vector3 GetCellCenterLocal(Vector3Int position) => CellToLocal(position) + new Vector3(cellSize.x * 0.5f, cellSize.y * 0.5f, 0f);
        public Vector3 GetCellCenterWorld(Vector3Int position) => transform.TransformPoint(GetCellCenterLocal(position));
    }

    public class Grid : GridLayout
    {
        private Vector3 m_CellSize = new Vector3(1f, 1f, 0f);
        public new Vector3 cellSize { get => m_CellSize; set => m_CellSize = value; }
        internal override Vector3 CellSizeInternal => m_CellSize;
    }
}

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject { }

    public class Tile : TileBase
    {
        public enum ColliderType { None = 0, Sprite = 1, Grid = 2 }
        public Sprite sprite;
        public ColliderType colliderType = ColliderType.Sprite;
    }

    public sealed class Tilemap : GridLayout
    {
        // the tiles as serialized (positions and tiles side by side), so an Instantiate copy keeps them;
        // the look-up dictionary is rebuilt from them on first use
        private List<Vector3Int> m_Positions = new List<Vector3Int>();
        private List<TileBase> m_TileList = new List<TileBase>();
        [System.NonSerialized] private Dictionary<Vector3Int, TileBase> m_Lookup;
        private Dictionary<Vector3Int, TileBase> m_Tiles
        {
            get
            {
                if (m_Lookup == null)
                {
                    m_Lookup = new Dictionary<Vector3Int, TileBase>();
                    for (int i = 0; i < m_Positions.Count; i++) m_Lookup[m_Positions[i]] = m_TileList[i];
                }
                return m_Lookup;
            }
        }
        private BoundsInt m_Bounds;

        private Grid layoutGrid => GetComponentInParent<Grid>();
        internal override Vector3 CellSizeInternal => layoutGrid != null ? layoutGrid.cellSize : Vector3.one;
        public BoundsInt cellBounds => m_Bounds;
        internal int Version { get; private set; }
        internal IEnumerable<KeyValuePair<Vector3Int, TileBase>> Tiles => m_Tiles;

        public void SetTile(Vector3Int position, TileBase tile)
        {
            int at = m_Tiles.ContainsKey(position) ? m_Positions.IndexOf(position) : -1;
            if (tile == null)
            {
                m_Tiles.Remove(position);
                if (at >= 0) { m_Positions.RemoveAt(at); m_TileList.RemoveAt(at); }
            }
            else
            {
                m_Tiles[position] = tile;
                if (at >= 0) m_TileList[at] = tile;
                else { m_Positions.Add(position); m_TileList.Add(tile); }
                Grow(position);
            }
            Version++;
        }

        public TileBase GetTile(Vector3Int position) => m_Tiles.TryGetValue(position, out var t) ? t : null;
        public T GetTile<T>(Vector3Int position) where T : TileBase => GetTile(position) as T;
        public bool HasTile(Vector3Int position) => m_Tiles.ContainsKey(position);

        public Tile.ColliderType GetColliderType(Vector3Int position)
            => GetTile(position) is Tile t ? t.colliderType : Tile.ColliderType.None;

        /// <summary>
        /// Refreshing here only bumps Version, which invalidates TilemapCollider2D's cached shape.
        /// In Unity it also fetches the tile data again and updates the renderer.
        /// </summary>
        public void RefreshTile(Vector3Int position) => Version++;
        public void RefreshAllTiles() => Version++;

        // bounds only grow when tiles are set; compressing shrinks them to the tiles present
        private void Grow(Vector3Int p)
        {
            if (m_Bounds.size.x == 0 || m_Bounds.size.y == 0)
            {
                m_Bounds = new BoundsInt(p, new Vector3Int(1, 1, 1));
                return;
            }
            var min = Vector3Int.Min(m_Bounds.min, p);
            var max = Vector3Int.Max(m_Bounds.max, p + new Vector3Int(1, 1, 1));
            m_Bounds = new BoundsInt(min, max - min);
        }

        public void CompressBounds()
        {
            m_Bounds = new BoundsInt();
            foreach (var p in m_Tiles.Keys) Grow(p);
        }
    }

    /// <summary>
    /// The body is empty, so nothing is drawn, unlike Unity, where this renderer draws the
    /// tilemap's tile sprites.
    /// </summary>
    public sealed class TilemapRenderer : Renderer { }

    // the union of the cells whose tile has a collider (Sprite and Grid colliders both taken as the cell)
    public sealed class TilemapCollider2D : Collider2D
    {
        [System.NonSerialized] private Shape2D m_Cached;
        [System.NonSerialized] private (int, Vector3, Quaternion, Vector3, Vector2) m_CacheKey;

        internal override Shape2D GetShape()
        {
            var map = GetComponent<Tilemap>();
            var key = (map != null ? map.Version : -1, transform.position, transform.rotation, transform.lossyScale, offset);
            if (m_Cached != null && key.Equals(m_CacheKey)) return m_Cached;
            m_CacheKey = key;
            return m_Cached = Build(map);
        }

        private Shape2D Build(Tilemap map)
        {
            var parts = new List<Shape2D>();
            if (map != null)
            {
                foreach (var kv in map.Tiles)
                {
                    if (map.GetColliderType(kv.Key) == Tile.ColliderType.None) continue;
                    var c = kv.Key;
                    var s = map.cellSize;
                    Vector3 o = offset;
                    parts.Add(Shape2D.Polygon(new Vector2[]
                    {
                        map.transform.TransformPoint(new Vector3(c.x * s.x, c.y * s.y) + o),
                        map.transform.TransformPoint(new Vector3((c.x + 1) * s.x, c.y * s.y) + o),
                        map.transform.TransformPoint(new Vector3((c.x + 1) * s.x, (c.y + 1) * s.y) + o),
                        map.transform.TransformPoint(new Vector3(c.x * s.x, (c.y + 1) * s.y) + o),
                    }));
                }
            }
            return Shape2D.Compound(parts);
        }
    }
}

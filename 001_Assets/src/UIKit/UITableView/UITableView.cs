/*
 * Lays cells out along a ScrollRect's content and keeps loaded only those near the viewport.
 * ReloadData asks the data source for a count and makes one holder per cell. RearrangeData asks
 * the delegate and margin source for lengths, stacks the rows into positions and resizes the
 * content. RefreshVisibleCells, run from LateUpdate whenever the scroll offset changes, loads
 * cells entering the viewport through the data source and unloads leaving ones by their lifecycle.
 * Unloaded cells wait in per-prefab pools for ReuseOrCreateCell.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIKit
{
    /// 沿 ScrollRect 的 content 排列单元格，只加载可视区域内的单元格，离开可视区域的按生命周期回收复用
    [RequireComponent(typeof(ScrollRect))]
    public class UITableView : UIBehaviour
    {
        /// <summary>
        /// Widens the visible range by this much on each side, so a cell exactly touching a
        /// viewport edge still counts as visible despite float error.
        /// </summary>
        public const float DEFAULT_REACHABLE_EDGE_TOLERANCE = 0.1f;

        public UITableViewDirection direction = UITableViewDirection.TopToBottom;

        public IUITableViewDataSource dataSource { get; set; }
        public IUITableViewDelegate @delegate { get; set; }
        public IUITableViewMargin marginDataSource { get; set; }

        private ScrollRect _scrollRect;
        public ScrollRect scrollRect => _scrollRect ? _scrollRect : (_scrollRect = GetComponent<ScrollRect>());
        public RectTransform content => scrollRect.content;

        private readonly List<UITableViewCellHolder> _holders = new List<UITableViewCellHolder>();
        /// <summary>
        /// Inactive cells waiting for reuse, keyed by the instance ID of the prefab they were made
        /// from.
        /// </summary>
        private readonly Dictionary<string, Queue<UITableViewCell>> _reusableCells = new Dictionary<string, Queue<UITableViewCell>>();
        private readonly Dictionary<int, UITableViewCell> _loadedCells = new Dictionary<int, UITableViewCell>();
        private float _contentLength;
        /// <summary>
        /// NaN never compares equal to an offset, so the first LateUpdate with data always
        /// refreshes.
        /// </summary>
        private float _lastOffset = float.NaN;
        private Coroutine _scrolling;

        protected override void Awake()
        {
            base.Awake();
            _scrollRect = GetComponent<ScrollRect>();
        }

        private void LateUpdate()
        {
            if (_holders.Count == 0 || !content) return;
            if (!Mathf.Approximately(_lastOffset, scrollOffset))
                RefreshVisibleCells();
        }

        #region 数据

        /// 重新向数据源取数量、长度并重新加载可视单元格
        public void ReloadData()
        {
            // Every loaded cell is unloaded with reloading set, so DestroyWhenDisappeared and
            // RecycleWhenReloaded cells also go to the pool. Sorting makes the delegate's
            // DidDisappear calls arrive in ascending index order.
            var loaded = new List<int>(_loadedCells.Keys);
            loaded.Sort();
            foreach (var index in loaded)
                UnloadCell(index, true);
            _holders.Clear();
            _columnCounts.Clear();
            var count = dataSource?.NumberOfCellsInTableView(this) ?? 0;
            for (var i = 0; i < count; i++)
                _holders.Add(new UITableViewCellHolder());
            RearrangeData();
        }

        /// 数量不变，重新计算长度与位置，已加载的单元格保留
        public void RearrangeData()
        {
            // Walks the holders row by row. A row is one cell for a list, or as many cells as the
            // grid asks for (at least one), and its length is its longest cell. For example, with
            // no margins, two columns and lengths 100, 80 and 120: row 0 holds cells 0 and 1 at
            // position 0 with length 100, row 1 holds cell 2 at 100, and the content is 220 long.
            var grid = dataSource as IUIGridViewDataSource;
            var position = 0f;
            var index = 0;
            var rowIndex = 0;
            while (index < _holders.Count)
            {
                var columns = grid == null ? 1 : Mathf.Max(1, grid.NumberOfColumnPerRow(this, rowIndex));
                var end = Mathf.Min(index + columns, _holders.Count);
                var length = 0f;
                for (var i = index; i < end; i++)
                    length = Mathf.Max(length, @delegate?.LengthForCellInTableView(this, i) ?? 0f);
                // Margins are asked per row, not per cell. A holder's position points past the
                // upper margin, at the cell's own start.
                var upper = marginDataSource?.LengthForUpperMarginInTableView(this, rowIndex) ?? 0f;
                var lower = marginDataSource?.LengthForLowerMarginInTableView(this, rowIndex) ?? 0f;
                var firstColumn = 0;
                // Only a grid's short last row is aligned, by shifting its first column. With 4
                // columns and 1 cell left, Center gives column 1 (3/2 rounded down). The right
                // side of a vertical table, or the bottom of a horizontal one, gives column 3.
                if (grid != null && end == _holders.Count && end - index < columns)
                {
                    var empty = columns - (end - index);
                    var alignment = grid.AlignmentOfCellsAtLastRow(this);
                    firstColumn = alignment == UITableViewAlignment.Center ? empty / 2
                        : (alignment == UITableViewAlignment.RightOrTop) == direction.IsVertical() ? empty : 0;
                }
                for (var i = index; i < end; i++)
                {
                    var holder = _holders[i];
                    holder.length = length;
                    holder.upperMargin = upper;
                    holder.lowerMargin = lower;
                    holder.position = position + upper;
                    holder.rowIndex = rowIndex;
                    holder.columnIndex = firstColumn + i - index;
                    _columnCounts[i] = columns;
                }
                position += upper + length + lower;
                index = end;
                rowIndex++;
            }
            _contentLength = position;
            if (content)
            {
                var size = content.sizeDelta;
                if (direction.IsVertical()) size.y = _contentLength;
                else size.x = _contentLength;
                content.sizeDelta = size;
                // Re-clamping keeps the old offset inside the new content, for example after the
                // content shrinks below the current scroll position.
                scrollOffset = Mathf.Clamp(scrollOffset, 0f, maxScrollOffset);
            }
            foreach (var pair in _loadedCells)
                LayoutCell(pair.Value, pair.Key);
            RefreshVisibleCells();
        }

        private readonly Dictionary<int, int> _columnCounts = new Dictionary<int, int>();

        #endregion

        #region 单元格

        /// 从回收池取出同一预制体的单元格，没有则实例化
        public T ReuseOrCreateCell<T>(T reference, UITableViewCellLifeCycle lifeCycle = UITableViewCellLifeCycle.RecycleWhenDisappeared, bool isAutoResize = false) where T : UITableViewCell
        {
            // The pool key is the prefab's instance ID, so cells from different prefabs never mix
            // even when they share a type.
            var identifier = reference.GetInstanceID().ToString();
            T cell = null;
            if (_reusableCells.TryGetValue(identifier, out var queue))
            {
                // Entries that do not cast to T are dequeued and left out of the pool.
                while (queue.Count > 0 && cell == null)
                    cell = queue.Dequeue() as T;
            }
            if (cell == null)
            {
                cell = Instantiate(reference, content, false);
                cell.reuseIdentifier = identifier;
            }
            // Lifecycle and auto-resize are set on every hand-out, so a reused cell takes the
            // caller's current values, not its old ones.
            cell.lifeCycle = lifeCycle;
            cell.isAutoResize = isAutoResize;
            cell.gameObject.SetActive(true);
            return cell;
        }

        public T GetLoadedCell<T>(int index) where T : UITableViewCell
        {
            return _loadedCells.TryGetValue(index, out var cell) ? cell as T : null;
        }

        public bool TryGetLoadedCell<T>(int index, out T cell) where T : UITableViewCell
        {
            cell = GetLoadedCell<T>(index);
            return cell != null;
        }

        private void RefreshVisibleCells()
        {
            if (!content) return;
            _lastOffset = scrollOffset;
            var start = _lastOffset - DEFAULT_REACHABLE_EDGE_TOLERANCE;
            var end = _lastOffset + viewportLength + DEFAULT_REACHABLE_EDGE_TOLERANCE;
            for (var i = 0; i < _holders.Count; i++)
            {
                var holder = _holders[i];
                // A cell counts as visible when any part of its span, margins included, meets the
                // widened viewport. Offset 200 with a 300 viewport keeps the cells that overlap
                // 199.9 to 500.1.
                var visible = holder.position + holder.length + holder.lowerMargin >= start
                              && holder.position - holder.upperMargin <= end;
                // RecycleWhenReloaded cells stay loaded off-screen until ReloadData.
                if (visible && !_loadedCells.ContainsKey(i))
                    LoadCell(i);
                else if (!visible && _loadedCells.TryGetValue(i, out var cell)
                                   && cell.lifeCycle != UITableViewCellLifeCycle.RecycleWhenReloaded)
                    UnloadCell(i, false);
            }
        }

        private void LoadCell(int index)
        {
            // The data source must return a cell here, typically one from ReuseOrCreateCell. It is
            // moved under content if it is elsewhere.
            var cell = dataSource.CellAtIndexInTableView(this, index);
            cell.index = index;
            if (cell.transform.parent != content)
                cell.transform.SetParent(content, false);
            _holders[index].loadedCell = cell;
            _loadedCells[index] = cell;
            LayoutCell(cell, index);
            @delegate?.CellAtIndexInTableViewWillAppear(this, index);
        }

        private void UnloadCell(int index, bool reloading)
        {
            // Unloading an index that is not loaded does nothing, not even the DidDisappear
            // callback.
            if (!_loadedCells.TryGetValue(index, out var cell)) return;
            _loadedCells.Remove(index);
            if (index < _holders.Count) _holders[index].loadedCell = null;
            if (cell)
            {
                cell.index = null;
                // Destroying happens only when a cell scrolls out. During ReloadData such cells
                // are pooled like the rest.
                if (cell.lifeCycle == UITableViewCellLifeCycle.DestroyWhenDisappeared && !reloading)
                {
                    Destroy(cell.gameObject);
                }
                else
                {
                    cell.gameObject.SetActive(false);
                    if (!_reusableCells.TryGetValue(cell.reuseIdentifier, out var queue))
                        _reusableCells[cell.reuseIdentifier] = queue = new Queue<UITableViewCell>();
                    queue.Enqueue(cell);
                }
            }
            @delegate?.CellAtIndexInTableViewDidDisappear(this, index);
        }

        /// 按方向把单元格放到 content 中的位置；网格时按列分配横向位置
        private void LayoutCell(UITableViewCell cell, int index)
        {
            // Each column gets an equal share of the content's cross size: a 600 wide vertical
            // grid with 3 columns gives 200 per column.
            var holder = _holders[index];
            var rt = cell.rectTransform;
            var vertical = direction.IsVertical();
            var grid = dataSource is IUIGridViewDataSource;
            var fromStart = direction.IsTopToBottomOrRightToLeft();
            var columns = _columnCounts.TryGetValue(index, out var c) ? c : 1;
            var crossLength = vertical ? content.rect.width : content.rect.height;
            var columnLength = crossLength / columns;

            // 主轴锚点：上 / 下 / 右 / 左；交叉轴：网格固定在起点，列表铺满
            Vector2 anchor = vertical ? new Vector2(0f, fromStart ? 1f : 0f) : new Vector2(fromStart ? 1f : 0f, 1f);
            // Pivot and anchors sit on the start edge of the main axis, so a cell's main position
            // is its distance from that edge, negative when the table runs downward or leftward.
            rt.pivot = anchor;
            rt.anchorMin = grid ? anchor : (vertical ? new Vector2(0f, anchor.y) : new Vector2(anchor.x, 0f));
            rt.anchorMax = grid ? anchor : (vertical ? new Vector2(1f, anchor.y) : new Vector2(anchor.x, 1f));

            var size = rt.sizeDelta;
            if (cell.isAutoResize)
            {
                if (vertical) size.y = holder.length; else size.x = holder.length;
                if (grid) { if (vertical) size.x = columnLength; else size.y = columnLength; }
            }
            // List cells stretch between the cross-axis anchors, so a zero cross size makes them
            // fill the content exactly.
            if (!grid) { if (vertical) size.x = 0f; else size.y = 0f; }
            rt.sizeDelta = size;

            var main = fromStart ? -holder.position : holder.position;
            var cellCross = vertical ? size.x : size.y;
            // Grid cells are centred in their column slot: column 1 of 200-wide slots with a
            // 160-wide cell sits at 200 + 20 = 220.
            var cross = grid ? holder.columnIndex * columnLength + (columnLength - cellCross) * 0.5f : 0f;
            rt.anchoredPosition = vertical ? new Vector2(cross, main) : new Vector2(main, -cross);
        }

        #endregion

        #region 滚动

        private RectTransform viewport => scrollRect.viewport ? scrollRect.viewport : (RectTransform)scrollRect.transform;

        private float viewportLength => direction.IsVertical() ? viewport.rect.height : viewport.rect.width;

        private float maxScrollOffset => Mathf.Max(0f, _contentLength - viewportLength);

        /// content 沿主轴从起始边滚过的距离
        private float scrollOffset
        {
            // The sign is chosen per direction so the offset grows as the content scrolls toward
            // its far end. Top-to-bottom content moves up (positive y), and left-to-right content
            // moves left (negative x).
            get
            {
                if (!content) return 0f;
                var p = content.anchoredPosition;
                switch (direction)
                {
                    case UITableViewDirection.TopToBottom: return p.y;
                    case UITableViewDirection.BottomToTop: return -p.y;
                    case UITableViewDirection.RightToLeft: return p.x;
                    default: return -p.x;
                }
            }
            set
            {
                var p = content.anchoredPosition;
                switch (direction)
                {
                    case UITableViewDirection.TopToBottom: p.y = value; break;
                    case UITableViewDirection.BottomToTop: p.y = -value; break;
                    case UITableViewDirection.RightToLeft: p.x = value; break;
                    default: p.x = -value; break;
                }
                content.anchoredPosition = p;
            }
        }

        public void ScrollToCellAt(int index, bool withMargin = false, float displacement = 0f,
            UITableViewAlignment rowAlignment = UITableViewAlignment.RightOrTop, bool animated = false, float time = 0.25f)
        {
            ScrollToCellAt(new UITableViewCellLocation(index, rowAlignment, withMargin, displacement), animated, time);
        }

        public void ScrollToCellAt(UITableViewCellLocation location, bool animated = false, float time = 0.25f)
        {
            if (location.index < 0 || location.index >= _holders.Count || !content) return;
            var holder = _holders[location.index];
            var top = holder.position - (location.withMargin ? holder.upperMargin : 0f);
            var bottom = holder.position + holder.length + (location.withMargin ? holder.lowerMargin : 0f);
            float target;
            // RightOrTop puts the span's start at the viewport start, LeftOrBottom puts its end at
            // the viewport end, and Center centres it. A span of 400 to 500 in a 300 viewport
            // centres at offset 300.
            switch (location.alignment)
            {
                case UITableViewAlignment.RightOrTop: target = top; break;
                case UITableViewAlignment.LeftOrBottom: target = bottom - viewportLength; break;
                default: target = (top + bottom - viewportLength) * 0.5f; break;
            }
            // Displacement is added before clamping, so the target never lies past either end of
            // the content.
            target = Mathf.Clamp(target + location.displacement, 0f, maxScrollOffset);
            if (_scrolling != null) StopCoroutine(_scrolling);
            _scrolling = null;
            // An inactive table cannot run coroutines, so in that case it jumps straight to the
            // target.
            if (animated && time > 0f && isActiveAndEnabled)
            {
                _scrolling = StartCoroutine(ScrollTo(target, time));
                return;
            }
            scrollOffset = target;
            RefreshVisibleCells();
        }

        private IEnumerator ScrollTo(float target, float time)
        {
            var from = scrollOffset;
            var elapsed = 0f;
            while (elapsed < time)
            {
                // Unscaled time keeps the animation moving while timeScale is zero.
                elapsed += Time.unscaledDeltaTime;
                scrollOffset = Mathf.Lerp(from, target, elapsed / time);
                RefreshVisibleCells();
                yield return null;
            }
            scrollOffset = target;
            RefreshVisibleCells();
            _scrolling = null;
        }

        #endregion
    }
}

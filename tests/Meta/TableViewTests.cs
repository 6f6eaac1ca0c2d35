/*
 * Builds a table over a ScrollRect, fed by Source, which answers as both data source and delegate
 * and records the indices that appear and disappear. GridSource adds three columns per row and
 * right-aligns the short last row. One test lays seven cells out in a grid; the other scrolls a
 * twenty-cell list and reads the content offset.
 */
using System.Collections.Generic;
using UIKit;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Scroll lists (the list with reused cells runs through the camp in tests/Camp/MailPanelTests): the grid layout and scrolling to a cell.
[Collection("Engine")]
public class TableViewTests
{
    public class TestCell : UITableViewCell { }

    class Source : IUITableViewDataSource, IUITableViewDelegate
    {
        public TestCell prefab;
        public int count = 20;
        public readonly List<int> appeared = new List<int>(), disappeared = new List<int>();
        public UITableViewCell CellAtIndexInTableView(UITableView t, int i) => t.ReuseOrCreateCell(prefab, UITableViewCellLifeCycle.RecycleWhenDisappeared);
        public int NumberOfCellsInTableView(UITableView t) => count;
        /// <summary>
        /// Every cell is 50 long, so twenty cells make 1000 of content, the figure the scroll
        /// limits below are worked from.
        /// </summary>
        public float LengthForCellInTableView(UITableView t, int i) => 50;
        public void CellAtIndexInTableViewWillAppear(UITableView t, int i) => appeared.Add(i);
        public void CellAtIndexInTableViewDidDisappear(UITableView t, int i) => disappeared.Add(i);
    }

    class GridSource : Source, IUIGridViewDataSource
    {
        public int NumberOfColumnPerRow(UITableView grid, int rowIndex) => 3;
        public UITableViewAlignment AlignmentOfCellsAtLastRow(UITableView grid) => UITableViewAlignment.RightOrTop;
    }

    // a 300x200 viewport whose content hangs from the top
    static (UITableView, RectTransform) Build(Source source)
    {
        var root = new GameObject("table", typeof(RectTransform));
        ((RectTransform)root.transform).sizeDelta = new Vector2(300, 200);
        var content = (RectTransform)new GameObject("content", typeof(RectTransform)).transform;
        content.SetParent(root.transform, false);
        // Top anchors and a top-left pivot make scrolling down raise anchoredPosition.y and place
        // cells at negative y.
        content.anchorMin = new Vector2(0, 1);
        content.anchorMax = new Vector2(1, 1);
        content.pivot = new Vector2(0, 1);
        content.sizeDelta = Vector2.zero;
        root.AddComponent<ScrollRect>().content = content;
        var table = root.AddComponent<UITableView>();
        var template = Engine.Prefab("cell");
        // The 80-wide template is narrower than a 100-wide grid column, so a grid cell starts 10
        // in from its column's left edge.
        template.AddComponent<RectTransform>().sizeDelta = new Vector2(80, 50);
        source.prefab = template.AddComponent<TestCell>();
        table.dataSource = source;
        table.@delegate = source;
        return (table, content);
    }

    [Fact]
    public void GridPacksColumnsAndAlignsTheShortLastRow()
    {
        var source = new GridSource { count = 7 };
        var (table, content) = Build(source);

        table.ReloadData();
        // Seven cells at three per row take three rows of 50, so the content is 150 high.
        Assert.Equal(150f, content.sizeDelta.y);
        var fifth = table.GetLoadedCell<TestCell>(5).rectTransform.anchoredPosition;
        Assert.Equal(new Vector2(210, -50), fifth); // row 1, column 2 of 100-wide columns, centred
        var last = table.GetLoadedCell<TestCell>(6).rectTransform.anchoredPosition;
        Assert.Equal(new Vector2(210, -100), last); // alone on the last row, pushed to the right
    }

    [Fact]
    public void ScrollToCellAlignsTheRowAndStopsAtTheEnd()
    {
        var source = new Source();
        var (table, content) = Build(source);
        table.ReloadData();

        table.ScrollToCellAt(10, rowAlignment: UITableViewAlignment.RightOrTop);
        // Cell 10 starts at 10 × 50 = 500, and top alignment puts that edge at the top of the
        // viewport.
        Assert.Equal(500f, content.anchoredPosition.y);
        Assert.NotNull(table.GetLoadedCell<TestCell>(10));

        table.ScrollToCellAt(3, rowAlignment: UITableViewAlignment.LeftOrBottom);
        Assert.Equal(0f, content.anchoredPosition.y); // 200 - 200

        table.ScrollToCellAt(19, rowAlignment: UITableViewAlignment.RightOrTop);
        // Cell 19 would align at 950, but 1000 of content in a 200 viewport stops scrolling at
        // 800.
        Assert.Equal(800f, content.anchoredPosition.y);
    }
}

/*
 * Contracts the table view calls. The data source gives the count and each cell, and the delegate
 * gives cell lengths and hears when cells appear and disappear. The margin source adds space above
 * and below each row. A data source that also implements the grid interface turns rows into
 * several columns.
 */
namespace UIKit
{
    public enum UITableViewDirection
    {
        TopToBottom,
        BottomToTop,
        RightToLeft,
        LeftToRight,
    }

    /// 行（或网格最后一行）对齐方式：竖向表格是上/下，横向表格是右/左
    public enum UITableViewAlignment
    {
        RightOrTop,
        LeftOrBottom,
        Center,
    }

    public enum UITableViewCellLifeCycle
    {
        /// 离开可视区域时回收，等待复用
        RecycleWhenDisappeared,
        /// 一直保留到下次 ReloadData 才回收
        RecycleWhenReloaded,
        /// 离开可视区域时销毁
        DestroyWhenDisappeared,
    }

    public interface IUITableViewDataSource
    {
        UITableViewCell CellAtIndexInTableView(UITableView tableView, int index);
        int NumberOfCellsInTableView(UITableView tableView);
    }

    public interface IUITableViewDelegate
    {
        float LengthForCellInTableView(UITableView tableView, int index);
        void CellAtIndexInTableViewWillAppear(UITableView tableView, int index);
        void CellAtIndexInTableViewDidDisappear(UITableView tableView, int index);
    }

    public interface IUITableViewMargin
    {
        float LengthForUpperMarginInTableView(UITableView tableView, int rowIndex);
        float LengthForLowerMarginInTableView(UITableView tableView, int rowIndex);
    }

    /// 数据源实现此接口时，表格按网格排列（每行若干列）
    public interface IUIGridViewDataSource
    {
        /// <summary>
        /// The table treats values below one as one column.
        /// </summary>
        int NumberOfColumnPerRow(UITableView grid, int rowIndex);
        UITableViewAlignment AlignmentOfCellsAtLastRow(UITableView grid);
    }
}

/*
 * Mutable record kept for each cell: the loaded cell if there is one, its length, upper and lower
 * margins, its position, and its row and column indices.
 */
namespace UIKit
{
    /// 这个Holder只是一个存储器 不是最终数据
    internal class UITableViewCellHolder
    {
        public UITableViewCell loadedCell { get; set; }
        public float length { get; set; }
        public float upperMargin { get; set; }
        public float lowerMargin { get; set; }
        public float position { get; set; }
        public int rowIndex { get; set; }
        public int columnIndex { get; set; }
    }
}

/*
 * Value type that names a target cell by index, together with an alignment, whether margins are
 * counted, and an extra displacement. The constructor sets all four fields.
 */
namespace UIKit
{
    public struct UITableViewCellLocation
    {
        public int index;
        public UITableViewAlignment alignment;
        public bool withMargin;
        public float displacement;
        
        public UITableViewCellLocation(int index, UITableViewAlignment alignment, bool withMargin, float displacement)
        {
            this.index = index;
            this.alignment = alignment;
            this.withMargin = withMargin;
            this.displacement = displacement;
        }
    }
}

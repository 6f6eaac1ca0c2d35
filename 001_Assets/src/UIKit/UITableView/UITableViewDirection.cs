/*
 * Extension checks on UITableViewDirection. IsVertical is true for the two vertical directions.
 * IsTopToBottomOrRightToLeft is true for TopToBottom and RightToLeft. Both throw
 * ArgumentOutOfRangeException for any value outside the four named cases, such as an integer cast
 * to the enum.
 */
using System;

namespace UIKit
{
    public static class UITableViewDirectionExtension
    {
        public static bool IsVertical(this UITableViewDirection self)
        {
            switch (self)
            {
                case UITableViewDirection.TopToBottom:
                case UITableViewDirection.BottomToTop:
                    return true;
                case UITableViewDirection.RightToLeft:
                case UITableViewDirection.LeftToRight:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException(nameof(self), self, null);
            }
        }

        public static bool IsTopToBottomOrRightToLeft(this UITableViewDirection self)
        {
            switch (self)
            {
                case UITableViewDirection.TopToBottom:
                // RightToLeft pairs with TopToBottom here, while LeftToRight returns false along
                // with BottomToTop.
                case UITableViewDirection.RightToLeft:
                    return true;
                case UITableViewDirection.BottomToTop:
                case UITableViewDirection.LeftToRight:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException(nameof(self), self, null);
            }
        }
        
    }
}

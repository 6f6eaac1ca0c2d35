/*
 * Daily reward UI interactable that adds nothing beyond UIInteractable except its type.
 */
using Framework.UIKit;

namespace UI
{
    public class UIDailyRewardInteractable : UIInteractable
    {
    
    }
}

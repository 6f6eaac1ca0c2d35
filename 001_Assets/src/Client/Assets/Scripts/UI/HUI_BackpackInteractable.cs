/*
 * Backpack UI interactable that adds nothing beyond UIInteractable except its own type.
 */
using Framework.UIKit;

namespace UI
{
    public class UIBackpackInteractable : UIInteractable
    {
    
    }
}

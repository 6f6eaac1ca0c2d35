/*
 * A table cell for a backpack entry. It holds an item view, a red-dot marker and a selection
 * image, and has no behavior of its own.
 */
using UIKit;
using UnityEngine.UI;
using UnityEngine.ScrollExtensions;
using Framework;

public class BackpackItem : UITableViewCell
{
    public ObjectItem                   objectItem;
    public RedNoteBehaviour             redDotRedNoteBehaviour;
    public Image                        selectImg;
}

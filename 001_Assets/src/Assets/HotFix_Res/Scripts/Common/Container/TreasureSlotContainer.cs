/*
 * Extends a Button container with public rect transforms and colors, which Unity serializes so
 * they can be assigned per slot state in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using TableConfig;
using Random = UnityEngine.Random;

public class TreasureSlotContainer : Container<Button>
{
    public RectTransform selected;
    public RectTransform normal;
    public RectTransform locked;
    public RectTransform plus;

    public Color emptyColor;
    public Color equipColor;
    public Color lockedColor;


}

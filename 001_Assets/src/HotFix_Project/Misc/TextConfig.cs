/*
 * Plain holder for text styling; an outline counts as present whenever effectColor is not fully
 * clear.
 */
using UnityEngine;

public class TextConfig
{
    public Font font;
    public int fontSize;
    public Color color;
    public FontStyle fontStyle;
    public Color effectColor;
    public Vector2 effectDistance;
    public int halfSampleCountX;
    public int halfSampleCountY;
    public Component component;
    public bool hasOutline => effectColor != Color.clear;
}

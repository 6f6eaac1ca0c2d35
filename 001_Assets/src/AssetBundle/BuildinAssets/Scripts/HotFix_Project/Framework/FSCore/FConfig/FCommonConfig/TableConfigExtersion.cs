/*
 * Serializable pairs that bind a string id or an ESpace value to a Sprite, plus a field attribute
 * that carries a preview image height, 48 by default.
 */
using System;
using UnityEngine;
using UnityEngine.U2D;

[Serializable]
public class StringSprite
{
    public string id;
    public Sprite sprite;
}

[Serializable]
public class ESpaceSprite
{
    public ESpace space;
    public Sprite sprite;
}

[System.AttributeUsage(System.AttributeTargets.Field)]
public class SpritePreviewAttribute : PropertyAttribute
{
    public float imageHeight;
    public SpritePreviewAttribute(int height = 48)
    {
        imageHeight = height;
    }
}

/*
 * Draws a sliced Image that is cut off by fillAmount instead of being stretched. The custom path
 * runs only when slicedClipMode is on, the fill method is Horizontal or Vertical and the sprite
 * has a border; in every other case OnPopulateMesh uses the base Image mesh. GenerateSlicedSprite
 * works out four positions and four UVs per axis, moves the one edge that fillAmount lands on, and
 * emits up to three by three quads through AddQuad. GetAdjustedBorders fits the sprite borders to
 * the pixel-adjusted rect before any of this happens.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Sprites;
using UnityEngine.UI;

[AddComponentMenu("UI/ExtendImage")]
public class ExtendImage : Image {
    /// <summary>
    /// Four positions per axis for the nine-slice grid: 0 is the padded near edge, 1 the inner edge
    /// of the near border, 2 the inner edge of the far border, and 3 the padded far edge. Every
    /// entry is rewritten on each rebuild, so no state carries over between meshes.
    /// </summary>
    private readonly Vector2[] _sVertScratch = new Vector2[4];
    /// <summary>
    /// UV counterparts of the vertex scratch, in the same index order: outer min, inner min, inner
    /// max, outer max.
    /// </summary>
    private readonly Vector2[] _sUVScratch = new Vector2[4];
    /// <summary>
    /// Serialized switch that turns on the clipped nine-slice path; when it is false the component
    /// draws like a stock Image.
    /// </summary>
    [SerializeField] private bool slicedClipMode;

    protected override void OnPopulateMesh(VertexHelper vh) {
        // All three checks must pass. A sliced image with no border, or with any other fill
        // method, goes through the base mesh unchanged.
        if (type == Type.Sliced && slicedClipMode) {
            if (fillMethod == FillMethod.Horizontal || fillMethod == FillMethod.Vertical) {
                if (hasBorder) {
                    GenerateSlicedSprite(vh);
                    return;
                }
            }
        }

        base.OnPopulateMesh(vh);
    }

    private void GenerateSlicedSprite(VertexHelper toFill) {
        // overrideSprite takes priority when it is set. With no sprite at all, every UV, padding
        // and border value stays zero.
        Sprite s = overrideSprite ? overrideSprite : sprite;
        Vector4 outerUV, innerUV, padding, border;

        if (s != null) {
            outerUV = DataUtility.GetOuterUV(s);
            innerUV = DataUtility.GetInnerUV(s);
            padding = DataUtility.GetPadding(s);
            border = s.border;
        }
        else {
            outerUV = Vector4.zero;
            innerUV = Vector4.zero;
            padding = Vector4.zero;
            border = Vector4.zero;
        }

        Rect rect = GetPixelAdjustedRect();
        // Borders are stored in sprite pixels. Dividing by pixelsPerUnit converts them to rect
        // units before they are fitted to the rect.
        Vector4 adjustedBorders = GetAdjustedBorders(border / pixelsPerUnit, rect);
        padding = padding / pixelsPerUnit;

        _sVertScratch[0] = new Vector2(padding.x, padding.y);
        _sVertScratch[3] = new Vector2(rect.width - padding.z, rect.height - padding.w);

        _sVertScratch[1].x = adjustedBorders.x;
        _sVertScratch[1].y = adjustedBorders.y;

        _sVertScratch[2].x = rect.width - adjustedBorders.z;
        _sVertScratch[2].y = rect.height - adjustedBorders.w;

        // Up to here the positions are relative to the rect's corner. Adding rect.x and rect.y
        // moves them into local space; for example, a 100-wide rect pivoted at its centre has
        // rect.x = -50.
        for (int i = 0; i < 4; ++i) {
            _sVertScratch[i].x += rect.x;
            _sVertScratch[i].y += rect.y;
        }

        _sUVScratch[0] = new Vector2(outerUV.x, outerUV.y);
        _sUVScratch[1] = new Vector2(innerUV.x, innerUV.y);
        _sUVScratch[2] = new Vector2(innerUV.z, innerUV.w);
        _sUVScratch[3] = new Vector2(outerUV.z, outerUV.w);

        float xSlicedPercent = 0f;
        float xInnerPercent = 0f;
        float xRightPercent = 0f;
        float ySlicedPercent = 0f;
        float yInnerPercent = 0f;
        float yTopPercent = 0f;

        var v3X = _sVertScratch[3].x;
        var v0X = _sVertScratch[0].x;
        var v3Y = _sVertScratch[3].y;
        var v0Y = _sVertScratch[0].y;

        float totalWidth = v3X - v0X;
        float totalHeight = v3Y - v0Y;

        // Each axis is split into three fractions of the padded length, and the fractions add up
        // to 1. Example: width 100, no padding, near border 20 and far border 10 give
        // xSlicedPercent 0.2, xInnerPercent 0.7 and xRightPercent 0.1.
        xSlicedPercent = (_sVertScratch[1].x - v0X) / totalWidth;
        ySlicedPercent = (_sVertScratch[1].y - v0Y) / totalHeight;

        var v2X = _sVertScratch[2].x;
        var v1X = _sVertScratch[1].x;
        var v2Y = _sVertScratch[2].y;
        var v1Y = _sVertScratch[1].y;

        xInnerPercent = (v2X - v1X) / totalWidth;
        yInnerPercent = (v2Y - v1Y) / totalHeight;
        xRightPercent = (v3X - v2X) / totalWidth;
        yTopPercent = (v3Y - v2Y) / totalHeight;


        // Number of slice columns and rows to draw. The fill branch below drops whole slices that
        // lie past the fill edge.
        int xSegments = 3;
        int ySegments = 3;

        float tempValue;
        // Only the edge of the slice that fillAmount falls in is moved, and tempValue is the
        // unfilled fraction of that slice. Continuing the 20/70/10 example, fillAmount 0.55 falls
        // in the middle band: tempValue = 1 - (0.55 - 0.2) / 0.7 = 0.5, so vertex 2 moves from 90
        // to 55 and only two columns are drawn.
        if (fillMethod == FillMethod.Horizontal) {
            // The fill reaches into the far border. The far edge and its UV are pulled back
            // together, so the border texture is cropped rather than squashed.
            if (fillAmount >= xSlicedPercent + xInnerPercent) {
                tempValue = 1f - (fillAmount - (xSlicedPercent + xInnerPercent)) / xRightPercent;
                _sVertScratch[3].x -= (_sVertScratch[3].x - _sVertScratch[2].x) * tempValue;
                _sUVScratch[3].x -= (_sUVScratch[3].x - _sUVScratch[2].x) * tempValue;
            } else if (fillAmount >= xSlicedPercent) {
                // Middle band: the far border is dropped. Only the vertex moves, so the centre
                // texture is fitted to the shorter span.
                xSegments = 2;
                tempValue = 1f - (fillAmount - xSlicedPercent) / xInnerPercent;
                _sVertScratch[2].x -= (_sVertScratch[2].x - _sVertScratch[1].x) * tempValue;
            } else {
                // Near border only: one column is drawn, and both vertex 1 and its UV are cut
                // back. At fillAmount 0, tempValue is 1 and the column collapses to zero width.
                xSegments = 1;
                tempValue = 1f - fillAmount / xSlicedPercent;
                _sVertScratch[1].x -= (_sVertScratch[1].x - _sVertScratch[0].x) * tempValue;
                _sUVScratch[1].x -= (_sUVScratch[1].x - _sUVScratch[0].x) * tempValue;
            }
        } else if (fillMethod == FillMethod.Vertical) {
            if (fillAmount >= ySlicedPercent + yInnerPercent) {
                tempValue = 1f - (fillAmount - (ySlicedPercent + yInnerPercent)) / yTopPercent;
                _sVertScratch[3].y -= (_sVertScratch[3].y - _sVertScratch[2].y) * tempValue;
                _sUVScratch[3].y -= (_sUVScratch[3].y - _sUVScratch[2].y) * tempValue;
            } else if (fillAmount >= ySlicedPercent) {
                ySegments = 2;
                tempValue = 1f - (fillAmount - ySlicedPercent) / yInnerPercent;
                _sVertScratch[2].y -= (_sVertScratch[2].y - _sVertScratch[1].y) * tempValue;
            } else {
                ySegments = 1;
                tempValue = 1f - fillAmount / ySlicedPercent;
                _sVertScratch[1].y -= (_sVertScratch[1].y - _sVertScratch[0].y) * tempValue;
                _sUVScratch[1].y -= (_sUVScratch[1].y - _sUVScratch[0].y) * tempValue;
            }
        }

        // Clearing discards whatever the VertexHelper already held, so the mesh contains only the
        // quads added below.
        toFill.Clear();

        for (int ix = 0; ix < xSegments; ++ix) {
            var x2 = ix + 1;
            for (int iy = 0; iy < ySegments; ++iy) {
                // With fillCenter off, the centre slice (index 1 on both axes) is skipped. When an
                // axis has been cut to one segment, that slice is never reached anyway.
                if (!fillCenter && ix == 1 && iy == 1) continue;

                var y2 = iy + 1;

                // Each quad spans scratch indices ix to ix+1 on x and iy to iy+1 on y. Positions
                // and UVs come from the same indices, so texture and geometry stay aligned.
                AddQuad(
                    toFill,
                    new Vector2(_sVertScratch[ix].x, _sVertScratch[iy].y),
                    new Vector2(_sVertScratch[x2].x, _sVertScratch[y2].y),
                    color,
                    new Vector2(_sUVScratch[ix].x, _sUVScratch[iy].y),
                    new Vector2(_sUVScratch[x2].x, _sUVScratch[y2].y)
                );
            }
        }
    }

    /// <summary>
    /// Appends four corners in the order bottom-left, top-left, top-right, bottom-right, then two
    /// triangles over them. startIndex is the vertex count before the adds, so the indices point at
    /// these new vertices even when earlier quads already exist.
    /// </summary>
    static void AddQuad(VertexHelper vertexHelper, Vector2 posMin, Vector2 posMax, Color32 color, Vector2 uvMin, Vector2 uvMax) {
        int startIndex = vertexHelper.currentVertCount;

        vertexHelper.AddVert(new Vector3(posMin.x, posMin.y, 0), color, new Vector2(uvMin.x, uvMin.y));
        vertexHelper.AddVert(new Vector3(posMin.x, posMax.y, 0), color, new Vector2(uvMin.x, uvMax.y));
        vertexHelper.AddVert(new Vector3(posMax.x, posMax.y, 0), color, new Vector2(uvMax.x, uvMax.y));
        vertexHelper.AddVert(new Vector3(posMax.x, posMin.y, 0), color, new Vector2(uvMax.x, uvMin.y));

        vertexHelper.AddTriangle(startIndex, startIndex + 1, startIndex + 2);
        vertexHelper.AddTriangle(startIndex + 2, startIndex + 3, startIndex);
    }

    /// <summary>
    /// Scales the borders (x left, y bottom, z right, w top) by the ratio of the pixel-adjusted
    /// rect to the RectTransform rect. It then shrinks an axis's pair proportionally when together
    /// they exceed the rect. Example: width 30 with borders 20 and 20 gives a ratio of 30/40 =
    /// 0.75, so each border becomes 15.
    /// </summary>
    private Vector4 GetAdjustedBorders(Vector4 border, Rect adjustedRect) {
        Rect originalRect = rectTransform.rect;

        for (int axis = 0; axis <= 1; axis++) {
            // A zero-sized original rect is skipped so the ratio never divides by zero.
            if (originalRect.size[axis] != 0) {
                float borderScaleRatio = adjustedRect.size[axis] / originalRect.size[axis];
                border[axis] *= borderScaleRatio;
                border[axis + 2] *= borderScaleRatio;
            }

            // Adjust the lower and upper border if they overlap.
            float combinedBorders = border[axis] + border[axis + 2];
            if (adjustedRect.size[axis] < combinedBorders && combinedBorders != 0) {
                float borderScaleRatio = adjustedRect.size[axis] / combinedBorders;
                border[axis] *= borderScaleRatio;
                border[axis + 2] *= borderScaleRatio;
            }
        }

        return border;
    }
}

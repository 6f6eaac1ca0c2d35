/*
 * Keeps an outline width and writes it to _OutlineWidth on the sibling Graphic's rendering
 * material only through the property setter, never from the serialized field alone.
 */
using UnityEngine;
using UnityEngine.UI;

/// 选中描边：描边宽度写入所在 Graphic 材质的 _OutlineWidth（0 为不描边）
public class Outline : MonoBehaviour
{
    private static readonly int OutlineWidthId = Shader.PropertyToID("_OutlineWidth");

    [SerializeField] private float outlineWidth;

    public float OutlineWidth
    {
        get => outlineWidth;
        set
        {
            outlineWidth = value;
            if (TryGetComponent<Graphic>(out var graphic) && graphic.materialForRendering)
                graphic.materialForRendering.SetFloat(OutlineWidthId, value);
        }
    }
}

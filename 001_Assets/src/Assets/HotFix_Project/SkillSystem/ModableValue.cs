/*
 * Holds a base number plus upgrade modifiers. Reading it as a float applies the stored base
 * offset, scale and offset, with no extra scale.
 */
using System;

/// <summary>
/// 可被升级修改的数值：(base + baseOffset) * scale * (1 + extraScale) + offset
/// </summary>
[Serializable]
public class ModableValue
{
    public float baseValue;
    private float _baseOffset;
    private float _scale = 1f;
    private float _offset;

    public void SetBaseOffset(float baseOffset) => _baseOffset = baseOffset;

    public void SetScale(float scale) => _scale = scale;

    public void SetOffset(float offset) => _offset = offset;

    public float CalculateResult(float baseOffset, float scale, float extraScale, float offset)
    {
        return (baseValue + baseOffset) * scale * (1 + extraScale) + offset;
    }

    public static implicit operator float(ModableValue value)
    {
        // Example: base 10, base offset 2, scale 1.5 and offset 3 give (10 + 2) * 1.5 * 1 + 3 =
        // 21.
        return value.CalculateResult(value._baseOffset, value._scale, 0f, value._offset);
    }
}

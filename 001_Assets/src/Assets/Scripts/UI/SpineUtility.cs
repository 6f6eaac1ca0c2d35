/*
 * Parses a Spine skeleton's JSON to locate the horizontal center of its bounds as a fraction of
 * its width.
 */
using Newtonsoft.Json.Linq;
using Spine.Unity;

public static class SpineUtility
{
    /// 骨骼包围盒中心相对原点的横向偏移（占宽度的比例），取自 Spine 导出数据的 skeleton.x/width；没有数据时为 0
    public static float FindBonesCenter(this SkeletonDataAsset asset)
    {
        var json = asset && asset.skeletonJSON ? asset.skeletonJSON.text : null;
        if (string.IsNullOrEmpty(json)) return 0f;
        var skeleton = JObject.Parse(json)["skeleton"];
        var width = skeleton?.Value<float?>("width") ?? 0f;
        if (width <= 0f) return 0f;
        // Example: x of -50 and width of 200 give (-50 + 100) / 200 = 0.25.
        return (skeleton.Value<float>("x") + width * 0.5f) / width;
    }
}

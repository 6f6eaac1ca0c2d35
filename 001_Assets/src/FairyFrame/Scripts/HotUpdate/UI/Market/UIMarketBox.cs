using Spine.Unity;
using UnityEngine;

/// 商店开宝箱页里的一个宝箱（它的 Spine 动画）
public class UIMarketBox : MonoBehaviour
{
    public SkeletonGraphic graphic;
}

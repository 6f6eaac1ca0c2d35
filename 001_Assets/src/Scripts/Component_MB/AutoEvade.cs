using UnityEngine;

/// <summary>
/// 单位的自动闪避子物体，被击飞等位移控制时关闭
/// </summary>
public class AutoEvade : MonoBehaviour
{
}

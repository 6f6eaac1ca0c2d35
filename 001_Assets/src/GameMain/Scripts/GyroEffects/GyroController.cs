/*
 * Serializable settings for one gyro-driven object, holding a reference to that object and its
 * recorded start vector.
 */
using UnityEngine;

[System.Serializable]
public class GyroConfig
{
    public string name;
    [HideInInspector]public GameObject go;  //对应的物体
    public bool isRotate;                   //是否为旋转动画
    public bool isBack;                     //false:背部不显示(正面代码 }); true:背面代码 })
    public float rangeX;                    //x轴允许的最大回弹范围
    public float rangeY;                    //y轴允许的最大回弹范围
    public float speedX;                    //x轴速度
    public float speedY;                    //y轴速度
    public float lerpParam;                 //lerp插值参数
    [HideInInspector]
    public Vector3 startVector3;            //开始时记录对应物体的vector3
    [HideInInspector]
    public float lastDeltaX = 0;            //上一次x轴陀螺仪的值
    [HideInInspector]
    public float lastDeltaY = 0;            //上一次y轴陀螺仪的值

    /// <summary>
    /// Drops the object reference, after which Reset does nothing.
    /// </summary>
    public void Clear() {
        go = null;
    }

    /// <summary>
    /// Moves the object back to the recorded start vector as its local position; skipped when no
    /// object is attached.
    /// </summary>
    public void Reset() {
        if (this.go != null) {
            this.go.transform.localPosition = startVector3;
        }
    } 
}

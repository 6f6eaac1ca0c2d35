/*
 * Holds gyro effect settings in the inspector. Through Get, it copies them, together with this
 * object and its current transform, into a new GyroConfig.
 */
using UnityEngine;

public class GyroComponent : BaseMonoBehaviour
{
    public bool isRotate = false;        //是否为旋转动画
    public bool isBack;               //false:背部不显示(正面代码 }); true:背面代码 })

    public float rangeX = 10;            //x轴允许的最大回弹范围
    public float rangeY = 10;            //y轴允许的最大回弹范围
    public float speedX = 1;             //x轴速度
    public float speedY = 1;             //y轴速度
    public float lerpParam = 0;          //lerp插值参数
    public float lastDeltaX = 0;         //上一次x轴陀螺仪的值
    public float lastDeltaY = 0;         //上一次y轴陀螺仪的值

    /// <summary>
    /// For rotation effects the start vector is the local Euler angles, otherwise the local
    /// position, read at the moment Get is called.
    /// </summary>
    public GyroConfig Get() {
        return new GyroConfig() {
            go = base.gameObject,
            isRotate = isRotate,
            isBack = isBack,
            startVector3 = isRotate ? transform.localEulerAngles : transform.localPosition,
            rangeX = rangeX,
            rangeY = rangeY,
            speedX = speedX,
            speedY = speedY,
            lerpParam = lerpParam,
            lastDeltaX = lastDeltaX,
            lastDeltaY = lastDeltaY
        };
    }
}

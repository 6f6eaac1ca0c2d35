/*
 * Moves a sprite's shadow with the device's tilt. Start turns the component off on devices without
 * a gyroscope and otherwise switches the gyroscope on. Each Update reads attitude z and x, clamps
 * them to xRange and yRange, and writes them as _ShadowOffset on the sprite's material instance.
 */
using Ball;
using GameLogic;
using UnityEngine;

public class GyroscopeShadow : MonoBehaviour
{
    private Gyroscope _gyroscope;

    public Vector2 xRange = new Vector2(-0.2f, 0.2f);
    public Vector2 yRange = new Vector2(-0.4f, 0.4f);
    [SerializeField] private float _valueGyroX;
    [SerializeField] private float _valueGyroY;
    
    private int _shadowOffset = Shader.PropertyToID("_ShadowOffset");
    private Material _material;
    void Start()
    {
        enabled = SystemInfo.supportsGyroscope;

        if (enabled)
        {
            _gyroscope = Input.gyro;

            if (_gyroscope != null)
            {
                _gyroscope.enabled = true;
            }

            _material = GetComponent<SpriteRenderer>().material;
        }
    }

    void Update()
    {
        if (_gyroscope != null)
        {
            //手持手机其实Y为轴，xy平面是手机屏幕，垂直摄像机方向
            _valueGyroX = _gyroscope.attitude.z;
            _valueGyroY = _gyroscope.attitude.x;
            
            // For example, z = 0.5 with the default range gives 0.2, so the offset never leaves
            // the set ranges.
            _valueGyroX = Mathf.Clamp(_valueGyroX, xRange.x, xRange.y);
            _valueGyroY = Mathf.Clamp(_valueGyroY, yRange.x, yRange.y);

            if (_material)
            {
                _material.SetVector(_shadowOffset, new Vector4(_valueGyroX, _valueGyroY, 0, 0));
            }
        }
    }
}

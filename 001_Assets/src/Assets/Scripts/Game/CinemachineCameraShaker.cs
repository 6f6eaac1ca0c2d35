/*
 * Shakes the transform it sits on. ShakeCamera starts or extends a shake. LateUpdate first undoes
 * last frame's offset, then rolls a new random planar one at the set frequency.
 */
using UnityEngine;

/// <summary>
/// 挂在主虚拟相机上的震屏：duration 秒内按 frequency 次/秒随机偏移 amplitude，结束后复位
/// </summary>
public class CinemachineCameraShaker : MonoBehaviour
{
    public float defaultAmplitude = 0.3f;
    public float defaultFrequency = 20f;

    private float _remaining;
    private float _amplitude;
    private float _frequency;
    private float _nextJump;
    private Vector3 _offset;

    public void ShakeCamera(float duration, float amplitude = -1f, float frequency = -1f)
    {
        // Max keeps a longer running shake from being cut short by a shorter request.
        _remaining = Mathf.Max(_remaining, duration);
        // A negative amplitude or a non-positive frequency falls back to the defaults.
        _amplitude = amplitude >= 0 ? amplitude : defaultAmplitude;
        _frequency = frequency > 0 ? frequency : defaultFrequency;
        _nextJump = 0;
    }

    private void LateUpdate()
    {
        transform.localPosition -= _offset;
        _offset = Vector3.zero;
        if (_remaining <= 0)
            return;

        // Unscaled time keeps shakes running while the game is paused.
        _remaining -= Time.unscaledDeltaTime;
        _nextJump -= Time.unscaledDeltaTime;
        if (_remaining > 0 && _nextJump <= 0)
        {
            _nextJump = 1f / _frequency;
            _offset = (Vector3)(Random.insideUnitCircle * _amplitude);
        }
        transform.localPosition += _offset;
    }
}

/*
 * Sends a storm across the land bound in one of four random directions and scatters attack props
 * near buildings along its path. Fire places the object, tweens it across the bound, starts the
 * prop coroutine tied to the object's lifetime and returns the storm's length. The tween
 * deactivates the object when it finishes, and OnDisable then clears the per-collider hit times so
 * the next pass can hit everything again. While active, trigger contact can apply a buff and
 * damage to colliders on the AI's hit layers.
 */
using DG.Tweening;
using MEC;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SandStorm : MonoBehaviour
{
    public FAtkParam atkParam;

    public Vector3 duration;

    public List<AttackProp> atkpropList = new();

    public bool bAttackOnTrigger;

    public float atkOnTriggerInterval = 999;

    public FAtkParam triggerAtkParam;

    public EBuffId triggerAtkBuff;

    Dictionary<Collider2D, float> colAtkTimeDict = new();

    /// <summary>
    /// Starts the storm
    /// </summary>
    /// <returns>Duration of the storm</returns>
    public float Fire()
    {
        // Earlier tweens are completed, which runs their OnComplete, before the object is
        // reactivated below. The tween id is the transform, so this call and OnDestroy both find
        // it.
        DOTween.Kill(transform, true);

        duration.z = Random.Range(duration.x, duration.y);

        var ranDir = GameManager.Instance.FourDir.RandomItem();

        var crossDir = Vector3.Cross(ranDir.normalized, Vector3.forward);

        // The scale axes are swapped for vertical travel so the storm spans the bound across its
        // path.
        transform.localScale = ranDir.x != 0 ? LandManager.Instance.Bound.localScale : LandManager.Instance.Bound.localScale.GetV3XYFlip();

        // The storm starts 100 units behind the bound centre, offset 6 units to the side, and the
        // tween moves it to 100 units ahead.
        transform.position = LandManager.Instance.Bound.position + crossDir * 6 - 100 * ranDir;

        transform.LookRight2D(ranDir);
        gameObject.SetActive(true);
        transform.DOMove(LandManager.Instance ? LandManager.Instance.Bound.position + crossDir * 6 + 100 * ranDir : Vector3.zero, duration.z)
            .SetUpdate(false).OnComplete(() => { gameObject?.SetActive(false); }).SetId(transform);

        Timing.RunCoroutine(FireAtkProp(ranDir).CancelWith(gameObject));

        AudioManager.Instance.PlaySFX(AudioManager.AudioType.sfx_storm);
        return duration.z;
    }

    private void OnDestroy()
    {
        DOTween.Kill(transform);
    }

    private IEnumerator<float> FireAtkProp(Vector3 ranDir)
    {
        if (BuildManager.Instance.PlacedBuildingsList.Count <= 0 || atkpropList.Count <= 0)
            yield break;
        float deltaWave = WaveManager.Instance.WaveCount;
        var totalWave = GameManager.Instance.SceneManager_TD.currentMission.TotalWaveCount;
        // With ints, Random.Range(3, 5) gives 3 or 4, which is then scaled from 1 to 3 by wave
        // progress held in a float. For example, wave 5 of 10 gives 6 or 8 props.
        var maxAtkpropCountInOnce = Random.Range(3, 5) * Mathf.Lerp(1, 3, deltaWave / totalWave);
        for (int i = 0; i < maxAtkpropCountInOnce; i++)
        {
            var building = BuildManager.Instance.PlacedBuildingsList.RandomItem();
            // An invalid pick still uses up an iteration and does not wait.
            if (building && building.transform)
            {
                var pos = building.transform.position;
                pos += (Vector3)Random.insideUnitCircle * 2;
                var atkpropObj = atkpropList.RandomItem().gameObject;
                pos.z = 0;
                // One axis is pinned to the storm's current position on its travel axis, so the
                // prop appears at the storm front, in line with the chosen building.
                if (ranDir.x != 0)
                    pos.x = transform.position.x;
                else
                    pos.y = transform.position.y;
                var atkProp = GameManager.Instance.Spawn(atkpropObj, pos).GetComponent<AttackProp>();
                atkProp.SetupAllProp(transform, atkParam, null, ranDir);
                atkProp.rotateForce = Random.Range(0.5f, 1.5f);
                yield return Timing.WaitForSeconds(Random.Range(0, 2f));
            }
        }
    }

    private void OnDisable()
    {
        colAtkTimeDict.Clear();
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        // A collider that was already hit is skipped if the interval is 999 or more, which allows
        // one hit per activation. It is also skipped if less than the interval has passed since
        // its last hit.
        if ((colAtkTimeDict.ContainsKey(collision) && (atkOnTriggerInterval >= 999 || Time.time - colAtkTimeDict[collision] <= atkOnTriggerInterval)) || !bAttackOnTrigger)
            return;
        if (triggerAtkParam == default || !collision.gameObject || !GetComponent<AIController>().HitLayers.Contains(collision.gameObject.layer))
            return;

        var hitInfo = default(FHitInfo);
        hitInfo.atkParam = triggerAtkParam;
        FBuffOvrdInfo buffOvrd = new() { id = triggerAtkBuff, ovrdVal = triggerAtkParam.buffVal, ovrdDuration = triggerAtkParam.buffDuration };
        hitInfo.sender = transform;
        hitInfo.reciever = collision.transform;

        collision.GetComponent<BuffComponent>()?.AddBuff(buffOvrd, hitInfo);
        collision.GetComponent<HPComponent>()?.GetDamage(hitInfo);

        colAtkTimeDict.AddOrEdit(collision, Time.time);
    }
}

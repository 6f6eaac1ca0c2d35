/*
 * Animates the NextWaveBtn children in on activation and out on deactivation, and can despawn its
 * active children. Each tween carries the panel transform as its id and uses SetUpdate(true), so
 * it ignores Time.timeScale.
 */
using UnityEngine;
using DG.Tweening;

public class UINextWavePanel : UIPanel
{
    public override void OnActivate(params object[] objs)
    {
        base.OnActivate(objs);

        var btns = GetComponentsInChildren<NextWaveBtn>(true);
        for (int i = 0; i < btns.Length; i++)
        {
            var btn = btns[i];
            // Completes and removes tweens with this id before new ones start, so show and hide
            // animations do not overlap.
            DOTween.Kill(transform, true);
            
            // The line stays hidden until the button finishes scaling in.
            btn.line.gameObject.SetActive(false);
            btn.transform.DOPunchRotation(Vector3.back * 360f, ActiveTime, 10, 1f)
                .SetUpdate(true)
                .SetId(transform);

            btn.transform.DOScale(1f, ActiveTime)
                .SetUpdate(true)
                .SetId(transform).OnComplete(() => btn.line.gameObject.SetActive(true));
                
        }
    }

	public override void OnDeactivate(params object[] objs)
	{
		base.OnDeactivate(objs);

        WaveManager.Instance.ClearAllLight2d();
        var btns = GetComponentsInChildren<NextWaveBtn>(true);
        foreach (var btn in btns)
        {
            DOTween.Kill(transform, true);
            
            btn.transform.DOPunchRotation(Vector3.forward * 360f, ActiveTime, 10, 1f)
                .SetUpdate(true)
                .SetId(transform);
            
            // Buttons only shrink to zero scale; they are not deactivated here.
            btn.transform.DOScale(0f, ActiveTime).SetUpdate(true).SetId(transform);
        }
    }

	public void DespawnAllNextWaveBtn()
	{
        // Unity's overloaded null check catches a destroyed panel or GameManager, so a late call
        // returns quietly.
        if (this == null || gameObject == null || transform == null || GameManager.Instance == null)
        {
            return;
        }

        // Walks backwards so that children removed by Despawn do not shift the indices still to be
        // visited.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform child = transform.GetChild(i);
            if (child != null && child.gameObject.activeSelf)
            {
                GameManager.Instance.Despawn(child);
            }
        }
    }
}

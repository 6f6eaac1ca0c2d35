/*
 * Writes the base's remaining heart count every frame. ShowRed snaps the text to the hint color
 * and then fades it back.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 基地剩余生命：随基地刷新，扣血时闪红
/// </summary>
public class HeartText : MonoBehaviour
{
    public Text text;
    public Color hintColor = Color.red;
    public float hintDuration = 0.5f;

    private Color _orgColor;

    private void Awake()
    {
        if (!text) text = GetComponentInChildren<Text>(true);
        if (text) _orgColor = text.color;
    }

    private void Update()
    {
        if (text && HomeBaseController.Instance)
            text.text = HomeBaseController.Instance.Heart.ToString();
    }

    public void ShowRed()
    {
        if (!text) return;
        // Killing the running fade lets a new hit restart it from full red.
        text.DOKill();
        text.color = hintColor;
        text.DOColor(_orgColor, hintDuration);
    }
}

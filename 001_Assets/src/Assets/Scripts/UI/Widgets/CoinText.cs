/*
 * Writes the player's coin count into its text every frame, and can flash the text toward a hint
 * color and back.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 建造栏的金币数：随玩家金币刷新，钱不够时闪红
/// </summary>
public class CoinText : MonoBehaviour
{
    public Text text;
    public Color hintColor = Color.red;
    public float hintDuration = 0.5f;

    private Color _orgColor;
    private bool _hinting;

    private void Awake()
    {
        if (!text) text = GetComponentInChildren<Text>(true);
        // Each flash returns to the color captured here.
        if (text) _orgColor = text.color;
    }

    private void Update()
    {
        if (text && PlayerController.Instance)
            text.text = PlayerController.Instance.Coin.Value.ToString();
    }

    public void NotEnoughCoinHint()
    {
        // Calls made during a flash are ignored. Each half of the flash takes half of
        // hintDuration.
        if (!text || _hinting) return;
        _hinting = true;
        text.DOColor(hintColor, hintDuration * 0.5f).OnComplete(() =>
        {
            text.DOColor(_orgColor, hintDuration * 0.5f).OnComplete(() => _hinting = false);
        });
    }
}

/*
 * Gives each child SpriteRenderer, inactive ones included, a random sprite from a list and, if
 * asked, a coin-flip horizontal mirror, then drifts the whole group along world X every frame.
 * Start applies the serialized sprites with random flips. Init can be called again with another
 * list and speed, and SetCloudColor tints every child.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 背景云朵组：子物体随机取图、随机翻转并缓慢飘动，可改颜色
/// </summary>
public class RandomSpriteGroup : MonoBehaviour
{
    public List<Sprite> sprites = new List<Sprite>();
    public List<Sprite> sea3Sprites = new List<Sprite>();
    public Transform transparencyController;
    public float moveSpeed;

    private void Start()
    {
        Init(sprites, moveSpeed, true);
    }

    public void Init(List<Sprite> spriteList, float speed, bool randomFlip)
    {
        moveSpeed = speed;
        // A null or empty list leaves the sprites as they are, but the new speed has already been
        // applied.
        if (spriteList == null || spriteList.Count == 0)
            return;
        foreach (var sr in GetComponentsInChildren<SpriteRenderer>(true))
        {
            sr.sprite = spriteList[Random.Range(0, spriteList.Count)];
            sr.flipX = randomFlip && Random.value < 0.5f;
        }
    }

    public void HideTransparencyController()
    {
        if (transparencyController)
            transparencyController.gameObject.SetActive(false);
    }

    public void SetCloudColor(Color color, float alpha)
    {
        color.a = alpha;
        foreach (var sr in GetComponentsInChildren<SpriteRenderer>(true))
            sr.color = color;
    }

    private void Update()
    {
        if (moveSpeed != 0)
            transform.position += Vector3.right * (moveSpeed * 0.01f * Time.deltaTime);
    }
}

/*
 * A scene singleton that spawns pickup items and plays their scatter animation. Awake registers
 * the instance and hooks scene loads, so that every DOTween tween whose id is this manager's
 * GameObject is killed; SpawnItem tags its tweens with that id. The count overload turns one id
 * and a count into a list. The list overload spawns each prop, flings it outward on a stagger, and
 * restores its scale and sort order when it lands.
 */
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ItemManager : SerializedMonoBehaviour
{
    public static ItemManager Instance;

    public const string kTag = "ItemManager";

    public static IntProperty birdFood => EnumDataTable.GetCntProperty(EPropId.misc_birdfood);

    public static IntProperty coin => EnumDataTable.GetCntProperty(EPropId.misc_coin);

    private void Awake()
    {
        // A second instance logs an error and destroys the older instance's GameObject, so the
        // newest instance wins.
        if (Instance)
        {
            Debug.LogError($"Has more than one Instance in the scene.");
            Destroy(Instance.gameObject);
        }

        Instance = this;
        SceneManager.sceneLoaded += DestroySelf;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= DestroySelf;
    }

    private void DestroySelf(Scene _scene, LoadSceneMode _mode)
    {
        // Unity's overloaded != treats a destroyed component as null, which guards a call that
        // arrives after destruction.
        if (this != null)
        {
            DOTween.Kill(gameObject);
        }
    }

    public void SpawnItem(EPropId id, Vector3 originPos, Vector3 dir = default, int num = 1, float deltaAngle = 30f, float scale = 1f)
    {
        List<EPropId> ids = new List<EPropId>();
        // Counts above 20 spawn only 20 objects. For coins, the rest is credited to the player
        // directly: 35 coins spawn 20 and add 15.
        if (num > 20)
        {
            ids.Add(id, 20);
            if (id == EPropId.misc_coin)
            {
                PlayerController.Instance.AddCoin(num - 20);
            }
        }
        else
        {
            ids.Add(id, num);
        }

        SpawnItem(ids, originPos, dir, deltaAngle, scale);
    }

    public void SpawnItem(List<EPropId> itemIds, Vector3 originPos, Vector3 dir = default, float deltaAngle = 30, float scale = 1f)
    {
        List<Item> itemList = new List<Item>();

        for (int i = 0; i < itemIds.Count; i++)
        {
            if (PropManager.GetProp(itemIds[i]) == null)
                continue;
            // itemList.Count is the number spawned so far, so with no skips the angle is (i/2 +
            // 0.5) * deltaAngle, giving 15, 30, 45 degrees for deltaAngle 30. The rotation is
            // about the z axis, and a zero dir gives no offset.
            Vector3 targetDir = Quaternion.AngleAxis((i - (itemList.Count * 0.5f) + 0.5f) * deltaAngle, Vector3.forward) * dir;

            var newItem = GameManager.Instance.Spawn(PropManager.GetPropGO(itemIds[i]), originPos);
            if (!newItem)
            {
                // A failed spawn also stops all the items after it.
                break;
            }

            newItem.SetParent(null);

            if (LandManager.Instance.BlockMoveLayer.Contains(newItem.gameObject.layer))
            {
                newItem.GetComponent<Collider2D>().enabled = false;
            }

            var orgScale = newItem.localScale;
            newItem.localScale = orgScale * scale;
            
            var orgSortOrder = newItem.GetComponent<Renderer>().sortingOrder;
            // In flight the item is scaled and drawn at sort order 3; both are put back on
            // landing.
            newItem.GetComponent<Renderer>().sortingOrder = 3;
            // Each item moves one unit along targetDir in 0.5 s, delayed 0.05 s per index. SetId
            // ties the tween to this manager, so the kill on scene load stops it.
            newItem.DOMove(originPos + targetDir * 1, 0.5f).SetDelay(i * 0.05f).OnComplete(() =>
            {
                // The item may be destroyed before its tween finishes.
                if (newItem)
                {
                    newItem.GetComponent<Item>().bOnGround = true;
                    newItem.localScale = orgScale;
                    newItem.GetComponent<Renderer>().sortingOrder = orgSortOrder;

                }
            }).SetId(gameObject);
            itemList.Add(newItem.GetComponent<Item>());
        }
    }
}

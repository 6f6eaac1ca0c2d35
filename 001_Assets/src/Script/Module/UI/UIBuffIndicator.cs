/*
 * Shows one icon per buff id, each with a stack count. AddIndicator spawns a copy of the first
 * child for a new id and raises the count for repeats; RemoveIndicator lowers the count and
 * despawns the icon when it reaches zero. Visibility follows the player's detail layer through the
 * CanvasGroup alpha, and OnDespawn returns every icon so the indicator can be reused.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIBuffIndicator : MonoBehaviour, ISpawnable {
    /// <summary>
    /// Highest detail layer at which the icons stay visible; any higher layer sets the alpha to 0.
    /// </summary>
    [HideInInspector] public int showByDetailLayer = 0;
    /// <summary>
    /// Stack count and spawned icon per buff id. Both dictionaries are added to, removed from and
    /// cleared together, so they always hold the same keys.
    /// </summary>
    private Dictionary<EBuffId, int> buffIconCountDict = new Dictionary<EBuffId, int>();
    private Dictionary<EBuffId, Transform> buffIconDict = new Dictionary<EBuffId, Transform>();

    void OnEnable() {
        PlayerController playerController = PlayerController.Instance;
        playerController.OnChangeDetailLayer += ChangeDetailLayer;
        // Applies the current layer at once, because the event reports only later changes.
        ChangeDetailLayer(PlayerController.detailLayer);
    }

    void OnDisable() {
        PlayerController playerController = PlayerController.Instance;
        playerController.OnChangeDetailLayer -= ChangeDetailLayer;
    }

    public void AddIndicator(FBuff buff) {
        // Buffs without an icon are ignored here and in RemoveIndicator, so their stacks are never
        // counted.
        if (buff.icon == null) {
            return;
        }

        if (!buffIconCountDict.ContainsKey(buff.id)) {
            buffIconCountDict[buff.id] = 1;
            buffIconDict[buff.id] = GameManager.Instance.Spawn(transform.GetChild(0).gameObject, transform);
            buffIconDict[buff.id].GetComponent<Image>().sprite = buff.icon;
            buffIconDict[buff.id].gameObject.SetActive(true);
            // A single stack shows no number; from the second stack onward the label shows the
            // count.
            buffIconDict[buff.id].GetComponentInChildren<Text>().text = "";
        } else {
            buffIconCountDict[buff.id]++;
            buffIconDict[buff.id].GetComponentInChildren<Text>().text = buffIconCountDict[buff.id].ToString();
        }
    }

    public void RemoveIndicator(FBuff buff) {
        if (buff.icon == null) {
            return;
        }

        if (!buffIconCountDict.ContainsKey(buff.id)) {
            return;
        }

        buffIconCountDict[buff.id] -= 1;
        // Any count of one or more only updates the label, so a drop from 2 to 1 shows "1" rather
        // than the blank label used when the icon was first added.
        if (buffIconCountDict[buff.id] > 1) {
            buffIconDict[buff.id].GetComponentInChildren<Text>().text = buffIconCountDict[buff.id].ToString();
        } else if (buffIconCountDict[buff.id] == 1) {
            buffIconDict[buff.id].GetComponentInChildren<Text>().text = buffIconCountDict[buff.id].ToString();
        } else {
            // At zero, the entry is removed and the icon is returned to the pool.
            buffIconCountDict.Remove(buff.id);
            GameManager.Instance.Despawn(buffIconDict[buff.id]);
            buffIconDict.Remove(buff.id);
        }
    }

    private void ChangeDetailLayer(int detailLayer) {
        // The icons show at layers up to showByDetailLayer. Without a CanvasGroup on this object,
        // nothing changes.
        var active = detailLayer <= showByDetailLayer;
        if (TryGetComponent(out CanvasGroup canvasGroup)) {
            canvasGroup.alpha = active ? 1 : 0;
        }
    }

    public void OnSpawn() {
    }

    public void OnDespawn() {
        buffIconCountDict.Clear();
        foreach (var iconTrans in buffIconDict.Values) {
            GameManager.Instance.Despawn(iconTrans);
        }

        buffIconDict.Clear();
    }
}

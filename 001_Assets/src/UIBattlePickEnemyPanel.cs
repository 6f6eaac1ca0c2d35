/*
 * Lets the player pick up to 25 ordinary enemies of one stage for a battle, and totals a coin
 * reward from their hit points. OnActivate groups enemy ids by stage, prices each one and pages
 * the list for pickStage. Clicking an item spawns a paused, non-colliding enemy into a 5-column
 * formation. Deleting one kills it and then undoes its wave bookkeeping through a one-shot
 * enemy-dead listener. pickedEnemies and enemyCoinDict are shared by the list, the selection view
 * and the reward label.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using DG.Tweening;
using Framework.UIKit;
using TEngine;

public class UIBattlePickEnemyPanel : UIInteractivePanel
{
    /// <summary>
    /// Sum of the coin values of the picked enemies, recomputed on every RefreshSelection.
    /// </summary>
    [HideInInspector] public int totalCoinReward;
    public Transform listPanel;
    public Transform detailPanel;
    private Transform beginBtn;
    public EStage pickStage = EStage.none;
    [HideInInspector] public List<Transform> pickedEnemies = new List<Transform>();
    /// <summary>
    /// Coin value per enemy id: hit points divided by 40, rounded up.
    /// </summary>
    [HideInInspector] public Dictionary<EPropId, int> enemyCoinDict = new Dictionary<EPropId, int>();

    public override void OnActivate(params object[] objs)
    {
        base.OnActivate(objs);

        // The begin button is looked up and wired only once, so later activations don't stack
        // handlers.
        if (!beginBtn)
        {
            beginBtn = detailPanel.FindDeepChild("btn");
            beginBtn.GetComponent<Button>().onClick.RemoveAllListeners();
            beginBtn.GetComponent<Button>().onClick.AddListener(() =>
            {
                (GameManager.Instance.SceneManager_TD as SceneManagerBattle).BeginTheBattle();
            });
        }
        var stageDict = new Dictionary<EStage, List<EPropId>>();
        // Scans the id range 50000 to 50183 and keeps ids that belong to a stage, have a prop and
        // are ordinary enemies.
        for (var rawId = 50000; rawId < 50184; rawId++)
        {
            var id = (EPropId)rawId;
            var stage = PropManager.GetEnemyInStage(id);
            if (stage == EStage.none) continue;
            if (!PropManager.GetProp(id)) continue;
            if (!PropManager.IsOrdinaryEnemy(id)) continue;
            stageDict.AddOrDiscard(stage, new List<EPropId>());
            stageDict[stage].AddNew(id);
            // For example, MaxHP 100 gives 100/40 = 2.5, which is rounded up to 3 coins.
            enemyCoinDict.AddOrEdit(id, 
                Mathf.CeilToInt(PropManager.GetProp(id).GetComponent<HPComponent>().MaxHP/40f));
        }
        // OrderBy is stable, so the second sort orders by coin value and keeps name order among
        // equal coins.
        ChangePage(listPanel, stageDict[pickStage]
            .OrderBy((EPropId id) => id.ToString())
            .OrderBy((EPropId id) => enemyCoinDict[id])
            .ToList(), 0);
        RefreshSelection();
    }

    /// <summary>
    /// Shows 16 items per page. Page 1 covers indices 16 to 31. Item slots are reused, and Spawn is
    /// called with the first slot as template when the grid runs short.
    /// </summary>
    public void ChangePage(Transform panel, List<EPropId> itemList, int page)
    {
        Transform itemGrid = panel.FindDeepChild("list");
        int perNum = 16;
        itemGrid.DeactivateAllChild();
        int count = 0;
        for (int i = page * perNum; i < (1 + page) * perNum; i++)
        {
            if (i >= itemList.Count)
                break;
            var currentId = itemList[i];
            if (itemGrid.childCount <= count)
                GameManager.Instance.Spawn(itemGrid.GetChild(0).gameObject, itemGrid);
            itemGrid.GetChild(count).GetComponent<BuildPrepBtn>().SetupBtnUnlock(currentId);
            itemGrid.GetChild(count).GetComponent<Button>().onClick.RemoveAllListeners();
            // currentId is a fresh local on each iteration, so each button's closure adds its own
            // enemy.
            itemGrid.GetChild(count).GetComponent<Button>().onClick.AddListener(() =>
            {
                AddToSelection(currentId);
            });
            itemGrid.GetChild(count).FindDeepChild("cost").GetComponentInChildren<Text>().text = enemyCoinDict[currentId].ToString();
            itemGrid.GetChild(count).gameObject.SetActive(true);
            count++;
        }
        var pageParent = panel.FindDeepChild("pagination");
        // For example, 20 items give ceil(20/16) = 2 pages. With a single page, no pagination
        // buttons are shown.
        int totalPage = Mathf.CeilToInt((float)itemList.Count / perNum);
        pageParent.DeactivateAllChild();
        if (totalPage > 1)
        {
            for (var j = 0; j < totalPage; j++)
            {
                var pageNum = j;
                pageParent.GetChild(j).GetComponent<Button>().onClick.RemoveAllListeners();
                pageParent.GetChild(j).GetComponent<Button>().onClick.AddListener(()=>
                {
                    ChangePage(panel, itemList, pageNum);
                });
                // Disables the button of the page being shown, so only other pages can be clicked.
                pageParent.GetChild(j).GetComponent<Button>().interactable = (j != page);
                pageParent.GetChild(j).gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Caps the selection at 25, matching the "/25" label. The spawned enemy is paused, has no
    /// collider and is kinematic, so it stands still as a preview in wave 1.
    /// </summary>
    public void AddToSelection(EPropId id)
    {
        if (pickedEnemies.Count >= 25)
        {
            return;
        }
        var pos = new Vector2(10.5F, 2);
        var enemy = WaveManager.Instance.SpawnEnemy(id, pos, 1);
        enemy.GetComponent<AIController>().AIPause();
        enemy.GetComponent<Collider2D>().enabled = false;
        enemy.GetComponent<Rigidbody2D>().isKinematic = true;
        pickedEnemies.Add(enemy);
        RefreshSelection();
        RefreshEnemyPos();
    }

    /// <summary>
    /// The listener is added before InstantKill so that the death this kill raises reaches
    /// ClearWaveDeadNumDict.
    /// </summary>
    public void RemoveFromSelection(int index)
    {
        GameEvent.AddEventListener<Transform>(EventIds.event_enemyDead, ClearWaveDeadNumDict);
        pickedEnemies[index].GetComponent<AIController>().AIResume();
        pickedEnemies[index].GetComponent<HPComponent>().InstantKill(false);
        pickedEnemies.RemoveAt(index);
        RefreshSelection();
        RefreshEnemyPos();
    }

    /// <summary>
    /// Runs once per removal and unsubscribes itself first. It takes back the death counted for
    /// wave 1 and, if the enemy was in wave 1's list, drops it and lowers the first wave's total
    /// enemy count.
    /// </summary>
    void ClearWaveDeadNumDict(Transform enemy)
    {
        GameEvent.RemoveEventListener<Transform>(EventIds.event_enemyDead, ClearWaveDeadNumDict);
        if (WaveManager.Instance.WaveDeadNumDict.ContainsKey(1))
            WaveManager.Instance.WaveDeadNumDict[1] --;
        var ms = GameManager.Instance.SceneManager_TD.currentMission;
        if (WaveManager.Instance.WaveEnemyDict[1].Contains(enemy))
        {
            WaveManager.Instance.WaveEnemyDict[1].Remove(enemy);
            ms.waveData[0].totalEnemyNum -= 1;
        }
    }
    private void RefreshSelection()
    {
        // Does nothing while the panel is inactive, such as during the first OnActivate's base
        // call.
        if (!bActive) return;
        Transform subPanel = detailPanel.FindDeepChild("selection");
        subPanel.DeactivateAllChild();
        totalCoinReward = 0;
        for (var i = 0; i < pickedEnemies.Count; i++)
        {
            // index is copied so each delete button's closure removes its own slot.
            int index = i;
            var currentId = pickedEnemies[i].GetComponent<Prop>().id;
            if (subPanel.childCount <= i)
                GameManager.Instance.Spawn(subPanel.GetChild(0).gameObject, subPanel);
            subPanel.GetChild(i).GetComponentInChildren<BuildPrepBtn>(true).SetupBtnUnlock(currentId);
            subPanel.GetChild(i).GetComponentInChildren<BuildPrepBtn>(true).gameObject.SetActive(true);
            subPanel.GetChild(i).FindDeepChild("cost").GetComponentInChildren<Text>().text = enemyCoinDict[currentId].ToString();
            subPanel.GetChild(i).FindDeepChild("delete").GetComponent<Button>().onClick.RemoveAllListeners();
            subPanel.GetChild(i).FindDeepChild("delete").GetComponent<Button>().onClick.AddListener(()=>
            {
                RemoveFromSelection(index);
            });
            // Delete buttons are hidden when only one enemy is picked, so the selection never
            // becomes empty through them.
            subPanel.GetChild(i).FindDeepChild("delete").gameObject.SetActive(pickedEnemies.Count > 1);
            subPanel.GetChild(i).gameObject.SetActive(true);
            totalCoinReward += enemyCoinDict[currentId];
        }
        beginBtn.GetChild(1).GetComponentInChildren<Text>().text = "+" + totalCoinReward;
        detailPanel.FindDeepChild("enemyNum").GetComponent<Text>().text = pickedEnemies.Count + "/25";
    }

    /// <summary>
    /// Lays the picks out in rows of 5 from (10.5, 2). For example, i = 7 sits at (12.5, 1): column
    /// 2, one row down.
    /// </summary>
    public void RefreshEnemyPos()
    {
        var pos = new Vector2(10.5F, 2);
        for (var i = 0; i < pickedEnemies.Count; i++)
        {
            pickedEnemies[i].transform.position = pos + new Vector2(i%5, -Mathf.FloorToInt((float)i / 5));
        }
    }
}

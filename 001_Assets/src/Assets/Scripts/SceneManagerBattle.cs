/*
 * Battle scene where the player picks enemies before fighting. Start runs a setup routine that
 * waits for the home base, team selection and land. That routine builds the deck from the chosen
 * teams, fills the pick panel with every enemy listed in the level preset, and freezes the first
 * wave. BeginTheBattle releases the picked enemies and recomputes each wave's enemy count and
 * total HP.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MEC;
using TEngine;

public class SceneManagerBattle : SceneManagerTowerDefense
{
    public UIBattlePickEnemyPanel UIBattlePickEnemyPanel;
    public Interactable pickEnemyBtn;

    protected override void Start()
    {
        base.Start();
        Timing.RunCoroutine(Routinue().CancelWith(gameObject));
    }

    protected IEnumerator<float> Routinue()
    {
        // Waits until time runs and the home base has a collider; the base heart is then set to 1.
        yield return Timing.WaitUntilTrue(() => Time.timeScale > 0 && HomeBaseController.Instance.col);

        HomeBaseController.Instance.Heart = 1;
        //設定一下玩家選取的卡組
        yield return Timing.WaitUntilTrue(() => TeamManager.Instance.SelectedTeams.Count > 0);
        // Each card of each selected team is added at its maximum count.
        foreach (var x in TeamManager.Instance.SelectedTeams)
        {
            foreach (var t in TeamManager.Instance.TeamInfoDict[x].cardLvDict)
            {
                var cardInfo = new FCardInfo(t.Key);
                AddCardToDeck(cardInfo, 0, cardInfo.GetMaxNum());
            }
        }
        //檢查投石車
        yield return Timing.WaitUntilTrue(() => LandManager.Instance.posLandDict.Count >= 3);

        //發牌
        DrawCards();

        //加入第一波波次資料
        WaveManager.Instance.AddWaveData(1);
        WaveManager.Instance.SetupNextWave(1);

        //遍歷怪物
        foreach (var val in currentMission.selectedLevelPreset.waveSpawnInfoDict.Values)
        {
            foreach (var sp in val)
            {
                foreach (var sp2 in sp)
                {
                    foreach (var s in sp2.spawnList)
                    {
                        foreach (var s2 in s.enemies)
                        {
                            UIBattlePickEnemyPanel.AddToSelection(s2);
                        }
                    }
                }
            }
        }

        //先讀到第一波啦
        yield return Timing.WaitUntilTrue(() => WaveManager.Instance.WaveCount >= 1);

        //為第一波怪設定自動化停止
        foreach (var item in WaveManager.Instance.WaveEnemyDict[1])
        {
            item.GetComponent<AIController>().AIPause();
            item.GetComponent<Collider2D>().enabled = false;
            UIBattlePickEnemyPanel.pickedEnemies.Add(item);
        }
        UIBattlePickEnemyPanel.RefreshEnemyPos();

        UIManager.Instance.UILookAroundPanel.SetMouseFollowerPos(new Vector3(-2, 0));
    }

    public void BeginInteract()
    {
        // Ignored while a scene load is in progress.
        if (GameManager.Instance.loading)
            return;
        PlayerController.Instance.Interact(pickEnemyBtn);
    }

    public void BeginTheBattle()
    {
        // Each picked enemy resumes AI and physics, and takes its coin drop from the panel's
        // dictionary keyed by its Prop id.
        foreach (var item in UIBattlePickEnemyPanel.pickedEnemies)
        {
            item.GetComponent<AIController>().AIResume();
            item.GetComponent<Collider2D>().enabled = true;
            item.GetComponent<Rigidbody2D>().isKinematic = false;
            item.GetComponent<Enemy>().spawnCoin = UIBattlePickEnemyPanel.enemyCoinDict[item.GetComponent<Prop>().id];
        }

        //計算預期怪物總數
        var mission = GameManager.Instance.SceneManager_TD.currentMission;

        //設定波次資料
        var waveNum = 1;
        // Wave numbers count from 1 in waveData order. Each enemy assigned to that wave adds one
        // to the count and is appended to the wave's spawner list, which is created if missing.
        foreach (var waveData in mission.waveData)
        {
            waveData.totalEnemyNum = 0;
            waveData.totalEnemyHp = 0;
            foreach (var item in WaveManager.Instance.EnemyWaveDict)
            {
                if (item.Value == waveNum)
                {
                    waveData.totalEnemyNum++;
                    var spawnerData = WaveManager.Instance.WaveEnemyBySpawnerDict.TryGet(waveNum);
                    if (spawnerData == null)
                    {
                        spawnerData = new List<Transform>();
                        WaveManager.Instance.WaveEnemyBySpawnerDict.Add(waveNum, spawnerData);
                    }
                    spawnerData.Add(item.Key);
                    // Each enemy adds MaxHP times hpMul times one plus a tenth of its shield; an
                    // enemy without HPComponent adds 0. For example, MaxHP 100, hpMul 2 and shield
                    // 10 give 100 × 2 × 2 = 400.
                    var thisHp = item.Key.TryGetComponent(out HPComponent hp) ? hp.MaxHP : 0;
                    waveData.totalEnemyHp += thisHp * waveData.spawnInfo.hpMul * (1 + (hp ? hp.ShieldPoint : 0) / 10);
                }
            }
            waveNum++;
        }

        // Ends the picking interaction, hides the pick button and signals that enemy selection is
        // over.
        PlayerController.Instance.Interact();
        pickEnemyBtn.gameObject.SetActive(false);
        GameEvent.Send(EventIds.event_selectEnemyEnd);
    }
}

/*
 * Tower-defense scene that tracks play time differently and restricts a treasure shop's buffs.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;

public class SceneManagerAd2 : SceneManagerTowerDefense
{
    protected override void Start()
    {
        base.Start();
        Timing.RunCoroutine(Routinue().CancelWith(gameObject));
    }

    /// <summary>
    /// Replaces the base Update. GameTime grows only during a running wave, while startSceneTime
    /// grows every frame in real time.
    /// </summary>
    protected override void Update()
    {
        //遊戲尚未進行不增加時間
        if (!bGameOver && WaveManager.Instance.WaveCount > 0 && !WaveManager.Instance.breaking)
        {
            //遊戲進行才會消耗的時間
            GameTime += Time.deltaTime;
        }

        startSceneTime += Time.unscaledDeltaTime;
    }

    /// <summary>
    /// Hides the next-wave panel until no interact events remain or the lv2 end cutscene flag is
    /// set. It then polls every 0.5 seconds for a TreasureBuffShop reward and limits its shelf to
    /// two buffs.
    /// </summary>
    protected IEnumerator<float> Routinue()
    {
        UIManager.Instance.UINextWavePanel.gameObject.SetActive(false);
        yield return Timing.WaitUntilTrue(() => InteractEventManager.Instance.eventCount == 0 || CutsceneManager.GetFlagState(CutsceneFlagId.lv2EndCutscene));
        UIManager.Instance.UINextWavePanel.gameObject.SetActive(true);
        TreasureBuffShop treasureBuff = null;
        while (!treasureBuff)
        {
            treasureBuff = UIManager.Instance.UIRewardPanel.AllActiveReward.Find(r => r is TreasureBuffShop) as TreasureBuffShop;
            yield return Timing.WaitForSeconds(0.5f);
        }
        treasureBuff.PossibleShelfBuff = new List<EBuffId>()
        {
            EBuffId.tcbf_allRotatable,
            EBuffId.tcbf_baseGuard,
        };
    }
}

/*
 * Shows an upcoming boss in a detail panel. SetupBtn receives a pair of boss wave number and spawn
 * entries, stores it, and takes an enemy id from it before the base setup runs. SetupDetailPanel
 * then fills the panel with the waves left, the boss's animated skeleton, its name and its info.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class BossIndicateBtn : PropBtn
{
    KeyValuePair<int, List<WaveManager.FSpawnInfo>> nextBossKV;

    public override void SetupBtn(object obj)
    {
        // Any other object leaves the previously stored pair in place.
        if (obj != null && obj is KeyValuePair<int, List<WaveManager.FSpawnInfo>>)
            nextBossKV = (KeyValuePair<int, List<WaveManager.FSpawnInfo>>)obj;

        // The id is the first enemy of the first spawn list of the first entry, so each of these
        // nested lists needs at least one element.
        id = nextBossKV.Value[0].spawnList[0].enemies[0];
        base.SetupBtn(obj);
    }

    public override bool SetupDetailPanel()
    {
        if (!prop)
            return false;

        // Waves still to go, e.g. boss wave 7 at WaveCount 4 gives 3, which is put into the
        // "UI/Wave/Boss" format string.
        int count = nextBossKV.Key - WaveManager.Instance.WaveCount;

        string str = string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/Wave/Boss"), count);
        // A gap of exactly one uses the dedicated next-wave text instead.
        if (count == 1)
            str = I2.Loc.LocalizationManager.GetTranslation("UI/Wave/BossNextWave");

        detailPanel.FindDeepChild("wave").GetComponent<Text>().text = str;

        // Copies the prop's Spine data and skin onto the UI skeleton, starting in its AI idle
        // animation; Clear then Initialize(true) rebuilds it with the new asset.
        SkeletonGraphic skele = detailPanel.FindDeepChild("img").GetComponent<SkeletonGraphic>();
        SkeletonAnimation anim = prop.skeleAnim;
        skele.skeletonDataAsset = anim.skeletonDataAsset;
        skele.initialSkinName = anim.initialSkinName;
        skele.startingAnimation = prop.GetComponent<AIController>().IdleAnimName;
        skele.Clear();
        skele.Initialize(true);
        skele.MatchRectTransformWithBounds();

        detailPanel.FindDeepChild("name").GetComponent<Text>().text = prop.GetTranslatedName();
        detailPanel.FindDeepChild("info").GetComponent<Text>().text = prop.GetTranslatedInfo();

        return true;
    }

    protected override void SetDetailPanelActive(bool bActive)
    {
        SetDetailPanelActiveInternal(bActive);
    }
}

/*
 * Scripts a guided level on top of the tower defense scene manager. A single coroutine started in
 * Start drives the first three waves. It hides land and bridge pieces, tracks the first enemy of
 * wave 1 as chestFish, and pauses the game while cards fly into the deck. When that enemy's HP
 * reaches zero, it brings the hidden land back. The in-wave dialogs play through ShowDialog only
 * for players with no recorded clear of this advance and no failures. ChangeCardFace is subscribed
 * to the build panel refresh event during wave 3 and unsubscribed in OnDisable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MEC;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using I2.Loc;
using Random = UnityEngine.Random;

public class SceneManagerPathway : SceneManagerTowerDefense
{
    public Transform timerText;
    /// <summary>
    /// Holds BuildPrepBtn cards that are animated toward the build panel; the wave 2 step uses
    /// child indexes 0 to 9, so it needs at least ten children.
    /// </summary>
    public Transform showCardList;
    /// <summary>
    /// Prefab spawned as a child of each of the two cards shown in wave 3, centred on the card.
    /// </summary>
    public GameObject fx;
    protected override void Start()
    {
        base.Start();
        // CancelWith ties this coroutine to this GameObject, so the level script follows the scene
        // object's lifetime.
        Timing.RunCoroutine(Routinue().CancelWith(this.gameObject));
    }

    protected override void OnDisable()
    {
        // Pairs with the subscription added at the start of wave 3; removing a handler that was
        // never added leaves a C# event unchanged.
        UIManager.Instance.UIBuildPanel.OnRefreshPanel -= ChangeCardFace;
        base.OnDisable();
    }

    /// <summary>
    /// Runs on every OnRefreshPanel once subscribed, so every build button whose id is not the
    /// landmine gets the landmine sprite on the Image of its child at index 1.
    /// </summary>
    public void ChangeCardFace()
    {
        for (int i = 0; i < UIManager.Instance.UIBuildPanel.content.childCount; i++)
        {
            var child = UIManager.Instance.UIBuildPanel.content.GetChild(i);
            if (child.GetComponent<BuildBtn>().id != EPropId.pi_landmine_i)
            {
                child.GetChild(1).GetComponent<UnityEngine.UI.Image>().sprite =
                    PropManager.GetProp(EPropId.pi_landmine_i).Image;
            }
        }
    }

    protected IEnumerator<float> Routinue()
    {
        // True when this advance already has a best clear recorded or the mission has failed at
        // least once; every dialog inside Routinue is skipped when it is true.
        var bPlayedAdvance = MissionManager.Instance.BestAdvanceClearInfoDict.ContainsKey(currentMission.advance) ||
                             currentMission.failCount > 0;

        // Scanning before at least 12 land entries exist could miss pieces that have not been
        // registered yet.
        yield return Timing.WaitUntilTrue(() => LandManager.Instance.posLandDict.Count >= 12);
        var hideLandList = new List<Transform>();
        foreach (var kv in LandManager.Instance.posLandDict)
        {
            // Land at y up to 1 is hidden only when its id is not 0, while bridges at y up to 1
            // are hidden regardless; all are collected so they can be revealed later.
            if (kv.Key.y <= 1 && kv.Value.id != 0)
            {
                hideLandList.AddNew(kv.Value.transform);
            }
        }

        foreach (var kv in LandManager.Instance.posBridgeDict)
        {
            if (kv.Key.y <= 1)
            {
                hideLandList.AddNew(kv.Value.transform);
            }
        }

        foreach (var land in hideLandList)
        {
            land.gameObject.SetActive(false);
        }

        yield return Timing.WaitForSeconds(1);
        HideLeftRightLandTGS(false);
        // Waits until the game is unpaused and the home base has its col set before forcing Heart
        // to 1.
        yield return Timing.WaitUntilTrue(() => Time.timeScale > 0 && HomeBaseController.Instance.col);
        HomeBaseController.Instance.Heart = 1;

        // This bridge can appear after the first scan, so the coroutine waits for it, adds it to
        // the same list and hides it; the side grid is retagged again a second later.
        yield return Timing.WaitUntilTrue(
            () => LandManager.Instance.posBridgeDict.ContainsKey(new Vector3(-20.5f, 0.5f)));
        hideLandList.Add(LandManager.Instance.posBridgeDict[new Vector3(-20.5f, 0.5f)].transform);

        hideLandList.Last().gameObject.SetActive(false);

        yield return Timing.WaitForSeconds(1);
        HideLeftRightLandTGS(false);

        // Polls once per frame (MEC treats NegativeInfinity as "next frame") until wave 1 has an
        // enemy collection; its first entry becomes chestFish, whose HP and active state gate the
        // steps below.
        Transform chestFish = null;
        while (!chestFish)
        {
            if (WaveManager.Instance.WaveEnemyDict.TryGetValue(1, out var tfCol))
            {
                chestFish = tfCol.First();
            }

            yield return float.NegativeInfinity;
        }

        if (!bPlayedAdvance)
        {
            // The three arrays are matched by index: line, portrait, and whether the portrait goes
            // on the right.
            yield return Timing.WaitUntilDone(ShowDialog(
            new[]
            {
                LocalizationManager.GetTermTranslation(ETranslateType.Tutorial + "/" + ETranslateType.Dialogue + "/" + 50,
                    true, 0, true, false, null, null, true),
                LocalizationManager.GetTermTranslation(ETranslateType.Tutorial + "/" + ETranslateType.Dialogue + "/" + 51,
                    true, 0, true, false, null, null, true),
                LocalizationManager.GetTermTranslation(ETranslateType.Tutorial + "/" + ETranslateType.Dialogue + "/" + 52,
                    true, 0, true, false, null, null, true),
                LocalizationManager.GetTermTranslation(ETranslateType.Tutorial + "/" + ETranslateType.Dialogue + "/" + 53,
                    true, 0, true, false, null, null, true),
                LocalizationManager.GetTermTranslation(ETranslateType.Tutorial + "/" + ETranslateType.Dialogue + "/" + 54,
                    true, 0, true, false, null, null, true),
                LocalizationManager.GetTermTranslation(ETranslateType.Tutorial + "/" + ETranslateType.Dialogue + "/" + 55,
                    true, 0, true, false, null, null, true),
                LocalizationManager.GetTermTranslation(ETranslateType.Tutorial + "/" + ETranslateType.Dialogue + "/" + 56,
                    true, 0, true, false, null, null, true)
            },
                new[]
                {
                    EPortraitId.none, EPortraitId.chestFishNormal, EPortraitId.chestFishNormal, EPortraitId.chestFishNormal,
                    EPortraitId.assistAstounded, EPortraitId.assisitAnger, EPortraitId.assisitPoint
                },
                new[] { false, true, true, true, false, false, false }));
        }

        // The pause is keyed by firstWave, and the tween callback below resumes with the same key.
        GameManager.Instance.GamePause(nameof(EPauseLevel.firstWave));
        yield return Timing.WaitUntilTrue(() => WaveManager.Instance.WaveCount >= 1 && !CutsceneManager.Instance.bOnCutscene);
        showCardList.DeactivateAllChild();
        var card = new FCardInfo(EPropId.pi_landmine_i);
        showCardList.GetChild(0).GetComponent<BuildPrepBtn>().SetupBtn(card);
        showCardList.GetChild(0).gameObject.SetActive(true);
        // SetUpdate(true) makes these tweens ignore timeScale, so the card animates while the game
        // is paused.
        showCardList.DOScale(1, .5f).SetEase(Ease.InOutBack).SetUpdate(true);
        // Flies the card to the build panel content plus (2.5, 0.75) over 1 second after a
        // 0.5-second delay; on arrival it adds the card at its max count, hides the list, draws
        // and resumes.
        showCardList.GetChild(0).DOMove(UIManager.Instance.UIBuildPanel.content.position + new Vector3(2.5f, .75f), 1)
            .SetDelay(.5f).SetEase(Ease.InOutSine).OnComplete(() =>
            {
                AddCardToDeck(card, 0, card.GetMaxNum());
                showCardList.localScale = Vector3.zero;
                DrawCards();
                GameManager.Instance.GameResume(false, nameof(EPauseLevel.firstWave));
            }).SetUpdate(true);

        yield return Timing.WaitUntilTrue(() => chestFish.GetComponent<HPComponent>().HP <= 0);
        // First reveal: only hidden pieces at x up to 1.5 return, each with its cell tags and
        // pathfinding graph rebuilt over a LandDist-sized box; the rest wait for wave 2.
        foreach (var land in hideLandList)
        {
            if (land.transform.position.x <= 1.5f)
            {
                land.gameObject.SetActive(true);
                land.DOPunchScale(Vector2.one * 0.1f, 0.25f, 3, 1f).SetId(land);
                LandManager.Instance.SetupLandCellTag(land.Find("land").GetComponent<Tilemap>(), land.Find("wall").GetComponent<Tilemap>(), land.position);
                LandManager.Instance.UpdateGraphs(new Bounds(land.position, LandDist));
            }
        }

        UIManager.Instance.UINextWavePanel.transform.GetChild(0).GetComponentInChildren<UILineRenderer>(true).gameObject
            .SetActive(true);
        // Waits for the enemy to go inactive and then active again before the next dialog.
        yield return Timing.WaitUntilTrue(() => !chestFish.gameObject.activeSelf);

        yield return Timing.WaitUntilTrue(() => chestFish.gameObject.activeSelf);

        if (!bPlayedAdvance)
        {
            yield return Timing.WaitUntilDone(ShowDialog(
                new[]
                {
                    LocalizationManager.GetTermTranslation(ETranslateType.Tutorial + "/" + ETranslateType.Dialogue + "/" + 57,
                        true, 0, true, false, null, null, true),
                    LocalizationManager.GetTermTranslation(ETranslateType.Tutorial + "/" + ETranslateType.Dialogue + "/" + 58,
                        true, 0, true, false, null, null, true)
                },
                new[]
                {
                    EPortraitId.chestFishNormal, EPortraitId.assisitPoint
                },
                new[] { true, false }));
        }

        yield return Timing.WaitUntilTrue(() => WaveManager.Instance.WaveCount >= 2 && !CutsceneManager.Instance.bOnCutscene);

        GameManager.Instance.GamePause(nameof(EPauseLevel.secondWave));

        showCardList.DeactivateAllChild();

        // Ten cards: three landmines, three patchLand_ii and four patchLand.
        var cardList = new List<FCardInfo>
        {
            new FCardInfo(EPropId.pi_landmine_i),
            new FCardInfo(EPropId.po_patchLand_ii),
            new FCardInfo(EPropId.po_patchLand),
            new FCardInfo(EPropId.pi_landmine_i),
            new FCardInfo(EPropId.po_patchLand_ii),
            new FCardInfo(EPropId.po_patchLand),
            new FCardInfo(EPropId.pi_landmine_i),
            new FCardInfo(EPropId.po_patchLand_ii),
            new FCardInfo(EPropId.po_patchLand),
            new FCardInfo(EPropId.po_patchLand),
        };
        showCardList.DOScale(1, .5f).SetEase(Ease.InOutBack).SetUpdate(true);

        // Child index is 9 - i, so cardList[9] goes into child 0; delays are 0.5 + i*0.1, so i=0
        // leaves at 0.5s and i=9 leaves last at 1.4s and lands at 2.4s.
        for (int i = cardList.Count - 1; i >= 0; i--)
        {
            // A C# for loop shares one variable across iterations, so the callbacks need this
            // per-iteration copy to find their own card.
            var count = i;
            showCardList.GetChild(cardList.Count - 1 - i).GetComponent<BuildPrepBtn>().SetupBtn(cardList[i]);
            showCardList.GetChild(cardList.Count - 1 - i).gameObject.SetActive(true);

            showCardList.GetChild(cardList.Count - 1 - i).DOMove(UIManager.Instance.UIBuildPanel.content.position + new Vector3(2.5f, .75f), 1)
                .SetDelay(.5f + i * .1f).SetEase(Ease.InOutSine).OnComplete(() =>
                {
                    AddCardToDeck(cardList[count], 0, cardList[count].GetMaxNum());
                    showCardList.GetChild(cardList.Count - 1 - count).gameObject.SetActive(false);
                    // Only count 9, the last card to land, hides the list, draws and resumes, so
                    // the game stays paused until every card has been added.
                    if (count >= cardList.Count - 1)
                    {
                        showCardList.localScale = Vector3.zero;
                        DrawCards();
                        GameManager.Instance.GameResume(false, nameof(EPauseLevel.secondWave));
                    }
                }).SetUpdate(true);
        }

        yield return Timing.WaitUntilTrue(() => chestFish.GetComponent<HPComponent>().HP <= 0);
        // Second reveal brings back every piece still inactive, including the bridge hidden
        // earlier.
        foreach (var land in hideLandList)
        {
            if (land.transform.gameObject.activeSelf)
                continue;
            land.gameObject.SetActive(true);
            land.DOPunchScale(Vector2.one * 0.1f, 0.25f, 3, 1f).SetId(land);
            LandManager.Instance.SetupLandCellTag(land.Find("land").GetComponent<Tilemap>(), land.Find("wall").GetComponent<Tilemap>(), land.position);
            LandManager.Instance.UpdateGraphs(new Bounds(land.position, LandDist));
        }

        UIManager.Instance.UINextWavePanel.transform.GetChild(0).GetComponentInChildren<UILineRenderer>(true).gameObject
            .SetActive(true);
        yield return Timing.WaitUntilTrue(() => !chestFish.gameObject.activeSelf);

        yield return Timing.WaitUntilTrue(() => chestFish.gameObject.activeSelf);

        if (!bPlayedAdvance)
        {
            yield return Timing.WaitUntilDone(ShowDialog(
                new[]
                {
                    LocalizationManager.GetTermTranslation(ETranslateType.Tutorial + "/" + ETranslateType.Dialogue + "/" + 59,
                        true, 0, true, false, null, null, true),
                    LocalizationManager.GetTermTranslation(ETranslateType.Tutorial + "/" + ETranslateType.Dialogue + "/" + 60,
                        true, 0, true, false, null, null, true),
                    LocalizationManager.GetTermTranslation(ETranslateType.Tutorial + "/" + ETranslateType.Dialogue + "/" + 61,
                        true, 0, true, false, null, null, true)
                },
                new[]
                {
                    EPortraitId.chestFishNormal, EPortraitId.assisitPoint, EPortraitId.assisitPoint
                },
                new[] { true, false, false }));
        }

        yield return Timing.WaitUntilTrue(() => WaveManager.Instance.WaveCount >= 3 && !CutsceneManager.Instance.bOnCutscene);

        // From here on, every build panel refresh repaints the non-landmine buttons as landmines.
        UIManager.Instance.UIBuildPanel.OnRefreshPanel += ChangeCardFace;

        GameManager.Instance.GamePause(nameof(EPauseLevel.thirdWave));

        showCardList.DeactivateAllChild();
        // Only two cards are shown here, using cardList[1] and cardList[2], the patch cards.
        showCardList.GetComponent<HorizontalLayoutGroup>().spacing = 10;
        showCardList.GetChild(0).GetComponent<BuildPrepBtn>().SetupBtn(cardList[1]);
        showCardList.GetChild(1).GetComponent<BuildPrepBtn>().SetupBtn(cardList[2]);
        showCardList.GetChild(0).gameObject.SetActive(true);
        showCardList.GetChild(1).gameObject.SetActive(true);
        // After the 0.2-second pop-in, a 1-second scale tween on child 0 serves as a delay. Its
        // callback gives both cards the landmine sprite, spawns fx on each, and refreshes the
        // build panel.
        showCardList.DOScale(1, .2f).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(() =>
        {
            showCardList.GetChild(0).DOScale(1, 1).SetUpdate(true).OnComplete(() =>
            {
                showCardList.GetChild(0).GetComponent<BuildPrepBtn>().btnImage.sprite =
                    PropManager.GetProp(EPropId.pi_landmine_i).Image;
                showCardList.GetChild(1).GetComponent<BuildPrepBtn>().btnImage.sprite =
                    PropManager.GetProp(EPropId.pi_landmine_i).Image;
                GameManager.Instance.Spawn(fx, showCardList.GetChild(0).position, showCardList.GetChild(0))
                    .GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                GameManager.Instance.Spawn(fx, showCardList.GetChild(1).position, showCardList.GetChild(1))
                    .GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                UIManager.Instance.UIBuildPanel.RefreshPanel();
            });
        });
        // This is a separate tween, not chained to the one above: it starts after 3 seconds, after
        // the swap at about 1.2 seconds, then shrinks the list and resumes.
        showCardList.DOScale(0, .2f).SetEase(Ease.InBack).SetDelay(3).SetUpdate(true).OnComplete(() =>
        {
            GameManager.Instance.GameResume(false, nameof(EPauseLevel.thirdWave));
        });
    }

    /// <summary>
    /// On a clear, an extra two-line dialog plays when the x of the highest encountered advance is
    /// not above this mission's advance; gameOverShowEnd is set in either case before the base
    /// routine runs.
    /// </summary>
    public override IEnumerator<float> GameOver(bool gameClear = false)
    {
        if (gameClear)
        {
            if (AdvanceManager.maxEncounterAdvanceLv.Value.x <= currentMission.advance)
            {
                yield return Timing.WaitUntilDone(ShowDialog(
                    new[]
                    {
                        LocalizationManager.GetTermTranslation(ETranslateType.Tutorial + "/" + ETranslateType.Dialogue + "/" + 62,
                            true, 0, true, false, null, null, true),
                        LocalizationManager.GetTermTranslation(ETranslateType.Tutorial + "/" + ETranslateType.Dialogue + "/" + 63,
                            true, 0, true, false, null, null, true)
                    },
                    new[]
                    {
                        EPortraitId.chestFishNormal, EPortraitId.chestFishNormal
                    },
                    new[] { true, true }));
            }
        }

        GameManager.Instance.SceneManager_TD.gameOverShowEnd = true;
        yield return Timing.WaitUntilDone(base.GameOver(gameClear));
    }


    /// <summary>
    /// Retags a 25 by 25 block of grid cells on each side. On the right, columns run from world x
    /// 3.5 to 27.5, and only the x=3.5 column gets tag 14. On the left, columns run from -26.5 to
    /// -2.5, and only the -2.5 column gets 14. Every other cell gets -1.
    /// </summary>
    protected void HideLeftRightLandTGS(bool onlyHideRight = false)
    {
        for (int x = 0; x < 25; x++)
        {
            for (int y = 0; y < 25; y++)
            {
                Vector3 pos = new Vector3(3.5f, -2.5f) + new Vector3(x, y);
                
                LandManager.Instance.TGS.CellGetAtPosition(pos, true).tag =
                    x <= 0 ? 14 : -1;
            }
        }

        // With onlyHideRight set, the left block keeps its current tags.
        if (onlyHideRight)
        {
            return;
        }

        for (int x = 0; x < 25; x++)
        {
            for (int y = 0; y < 25; y++)
            {
                Vector3 pos = new Vector3(-26.5f, -2.5f) + new Vector3(x, y);
                LandManager.Instance.TGS.CellGetAtPosition(pos, true).tag =
                    x >= 24 ? 14 : -1;
            }
        }
    }

    /// <summary>
    /// Shows dialogs one line at a time, and each line advances on a mouse click or after 5
    /// seconds. The cutscene flag it sets stays on until the last line finishes, and Routinue's
    /// wave waits check CutsceneManager.Instance.bOnCutscene.
    /// </summary>
    public IEnumerator<float> ShowDialog(string[] dialogs, EPortraitId[] images = null, bool[] bRight = null)
    {
        CutsceneManager.SetOnCutScene(true);
        CutsceneManager.SetCinematicView(true);
        if (bRight[0])
        {
            CutsceneManager.SetDialogRightImg(images[0]);
        }
        else
        {
            CutsceneManager.SetDialogImg(images[0]);
        }

        CutsceneManager.SetDialogContent(dialogs[0]);
        // The first line ignores clicks for 0.5 seconds; its 5-second timeout counts from when it
        // appeared, including that lockout.
        float waittime = Time.time;
        yield return Timing.WaitUntilTrue(()=> Time.time - waittime > 0.5f);
        yield return Timing.WaitUntilTrue(()=> Input.GetMouseButtonDown(0) || Time.time - waittime > 5f);

        for (int i = 1; i < dialogs.Length; i++)
        {
            CutsceneManager.SetDialogContent(dialogs[i]);
            // When images is shorter than dialogs, later lines reuse the first portrait and side.
            if (images != null && images.Length > i)
            {
                if (bRight[i])
                {
                    CutsceneManager.SetDialogRightImg(images[i]);
                }
                else
                {
                    CutsceneManager.SetDialogImg(images[i]);
                }
            }
            else if(bRight[0])
            {
                CutsceneManager.SetDialogRightImg(images[0]);
            }
            else
            {
                CutsceneManager.SetDialogImg(images[0]);
            }

            waittime = Time.time;
            // Waiting one frame keeps the click that ended the previous line, still reported by
            // GetMouseButtonDown that frame, from also skipping this one.
            yield return float.NegativeInfinity;
            yield return Timing.WaitUntilTrue(()=> Input.GetMouseButtonDown(0) || Time.time - waittime > 5f);
        }

        // Clears the text, portrait and cinematic view before lowering the cutscene flag.
        CutsceneManager.DisableInfo();
        CutsceneManager.DisableDialogImg();
        CutsceneManager.SetCinematicView(false);
        CutsceneManager.SetOnCutScene(false);
    }
}

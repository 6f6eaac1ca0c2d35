/*
 * Runs a scripted tower-defense tutorial level in which land is revealed step by step and the
 * player is made to place and remove particular buildings. Start launches one MEC coroutine,
 * Routinue, which hides land pieces, edits grid cell tags through HideLeftLandTGS, and then waits
 * on game state such as placed buildings, the wave-1 enemy's position and its HP. At each stage it
 * shows dialog through ShowDialog, and it skips that dialog when the player has met this advance
 * level before. SetInfo places a hint panel, and Update moves the panel to follow infoTarget every
 * frame. GamePause and GameResume calls share string keys, so each pause is released by a resume
 * with the same key.
 */
using System.Collections.Generic;
using MEC;
using DG.Tweening;
using System.Linq;
using I2.Loc;
using UnityEngine;

public class SceneManagerPlacement : SceneManagerTowerDefense
{
    /// <summary>
    /// Hand pointer for the removal step; its sprite flips to handDown when each press tween starts
    /// and back to handUp when each loop completes.
    /// </summary>
    public Transform handTF;
    public Sprite handUp;
    public Sprite handDown;
    
    /// <summary>
    /// Faded ghost sprites that mark where roadblocks must go; placement is checked by exact
    /// position equality against these transforms.
    /// </summary>
    public Transform roadBlockSprite;
    public Transform roadBlock31Sprite;
    
    public UIInfoPanel infoPanel;
    /// <summary>
    /// Set only by the Transform overload of SetInfo and read by Update; the ratio overload sets it
    /// to null so the panel stops following.
    /// </summary>
    protected Transform infoTarget;
    protected Vector3 infoOffset;
    
    protected override void Start()
    {
        base.Start();
        // CancelWith(gameObject) ties the coroutine's lifetime to this GameObject, so the script
        // does not keep running after the scene object goes away.
        Timing.RunCoroutine(Routinue().CancelWith(gameObject));
    }

    protected IEnumerator<float> Routinue()
    {
        // True if a best clear is recorded for this advance or the mission has failed before;
        // every tutorial dialog below is skipped when true.
        bool bPlayedAdvance = MissionManager.Instance.BestAdvanceClearInfoDict.ContainsKey(currentMission.advance) || currentMission.failCount > 0;

        // The lookups below index the dictionaries by exact position and would throw if a key were
        // absent, so they wait until at least eight land entries exist.
        yield return Timing.WaitUntilTrue(() => LandManager.Instance.posLandDict.Count >= 8);

        List<Transform> hideLandList = new List<Transform>();
        // 4 major land
        hideLandList.Add(LandManager.Instance.posLandDict[new Vector3(-5.5f, 0.5f)].transform);
        hideLandList.Add(LandManager.Instance.posLandDict[new Vector3(-11.5f, 0.5f)].transform);
        hideLandList.Add(LandManager.Instance.posLandDict[new Vector3(0.5f, 6.5f)].transform);
        hideLandList.Add(LandManager.Instance.posLandDict[new Vector3(0.5f, 12.5f)].transform);
        // 4 major bridge
        hideLandList.Add(LandManager.Instance.posBridgeDict[new Vector3(-2.5f, 0.5f)].transform);
        hideLandList.Add(LandManager.Instance.posBridgeDict[new Vector3(-8.5f, 0.5f)].transform);
        hideLandList.Add(LandManager.Instance.posBridgeDict[new Vector3(0.5f, 3.5f)].transform);
        hideLandList.Add(LandManager.Instance.posBridgeDict[new Vector3(0.5f, 9.5f)].transform);
        
        // Deactivating these transforms hides the pieces; the same list is reactivated later in
        // two stages.
        foreach (Transform t in hideLandList)
        {
            t.gameObject.SetActive(false);
        }
        // The one-second wait comes before the grid cells are retagged, so HideLeftLandTGS runs
        // after the land setup has had time to finish.
        yield return Timing.WaitForSeconds(1f);
        HideLeftLandTGS();
        
        // assisit ready
        yield return Timing.WaitUntilTrue(() => UnityEngine.Time.timeScale > 0 && HomeBaseController.Instance.col);
        HomeBaseController.Instance.Heart = 1;
        // hide remove
        Transform rmvBdBtn = UIManager.Instance.UIBdRmvBtn.transform;
        rmvBdBtn.gameObject.SetActive(false);
        UIManager.Instance.UIBuildPanel.SetActive(false);
        UIManager.Instance.UIBuildPanel.refreshBdBtn.gameObject.SetActive(false);
        // wait fish near mine
        // fish reveal, add new land (bridge)
        yield return Timing.WaitUntilTrue(() => BuildManager.Instance.PlacedBuildingsList.Count(bd => bd.id == EPropId.pi_landmine_i) >= 4);
        // landmine buff
        foreach (var bd in BuildManager.Instance.PlacedBuildingsList)
        {
            if (bd.id != EPropId.pi_landmine_i) continue;
            // Only landmines already placed at this moment get BaseAtk 110; any placed later keep
            // their own value.
            bd.GetComponent<AIController>().BaseAtk = 110;
        }
        // The bridge at (-14.5, 0.5) is added to hideLandList, so it is hidden now and returns
        // with the other pieces later.
        yield return Timing.WaitUntilTrue(() => LandManager.Instance.posBridgeDict.ContainsKey(new Vector3(-14.5f, 0.5f)));
        hideLandList.Add(LandManager.Instance.posBridgeDict[new Vector3(-14.5f, 0.5f)].transform);
        hideLandList.Last().gameObject.SetActive(false);
        HideLeftLandTGS();
        
        // wait fish near half wall
        Transform chestFish = null;
        // Polls every frame until wave 1 has an entry in WaveEnemyDict, then keeps its first
        // transform; the script follows this same transform across later waves.
        while (!chestFish)
        {
            List<Transform> list;
            if (WaveManager.Instance.WaveEnemyDict.TryGetValue(1, out list))
            {
                chestFish = list.First();
            }
            yield return Timing.WaitForOneFrame;
        }
        yield return Timing.WaitUntilTrue(() => chestFish.gameObject.activeSelf);
        // assisit talk to fish
        if (!bPlayedAdvance)
        {
            // Each portrait and right-side flag pairs with the dialog line at the same index; true
            // shows the portrait on the right.
            yield return Timing.WaitUntilDone(ShowDialog(new string[]
            {
                LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.Dialogue}/{20}"),
                LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.Dialogue}/{21}"),
                LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.Dialogue}/{22}"),
                LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.Dialogue}/{23}"),
                LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.Dialogue}/{24}"),
                LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.Dialogue}/{25}"),
                LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.Dialogue}/{26}"),
            }, 
            new [] { EPortraitId.none, EPortraitId.chestFishNormal, EPortraitId.chestFishNormal, EPortraitId.assistAstounded, EPortraitId.assistAstounded, EPortraitId.assisitTear, EPortraitId.assisitTear}, 
            new []{false, true, true, false, false, false, false}));
        }
        
        // HP percentage thresholds pace the dialog: first below 0.9, then below 0.7.
        yield return Timing.WaitUntilTrue(() =>chestFish.GetComponent<HPComponent>().GetHPPctg() < 0.9f);
        // assist point cannon
        if (!bPlayedAdvance)
        {
            yield return Timing.WaitUntilDone(ShowDialog(new string[]
            {
                LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.Dialogue}/{27}"),
                LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.Dialogue}/{28}")
            }, 
            new [] { EPortraitId.chestFishNormal, EPortraitId.assisitPoint}, 
            new []{true, false}));
        }
        
        yield return Timing.WaitUntilTrue(() =>chestFish.GetComponent<HPComponent>().GetHPPctg() < 0.7f);
        // assist highlight bd
        if (!bPlayedAdvance)
        {
            yield return Timing.WaitUntilDone(ShowDialog(new string[]
            {
                LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.Dialogue}/{29}"),
            }, 
            new [] { EPortraitId.assisitPoint}, 
            new []{false}));
        }
        
        // assisit wave run backward
        FCardInfo cardInfo = new FCardInfo(EPropId.pi_roadBlock31_i);
        // Example: if GetMaxNum returned 3, the last argument would be (3 - 1) * 3 = 6.
        AddCardToDeck(cardInfo, 3, (cardInfo.GetMaxNum() - 1) * 3);
        
        // Loops until a pi_roadBlock13_i sits exactly on roadBlockSprite's position, or until the
        // fish deactivates.
        while (BuildManager.Instance.PlacedBuildingsList.Find(b => b.id == EPropId.pi_roadBlock13_i && b.transform.position == roadBlockSprite.position) == null
               && chestFish.gameObject.activeSelf)
        {
            // wait fish pass face wall
            if (chestFish.transform.position.x <= 11 && chestFish.gameObject.activeSelf)
            {
                // open build panel
                UIManager.Instance.UIBuildPanel.SetActive(true);
                UIManager.Instance.UIBuildPanel.refreshBdBtn.gameObject.SetActive(true);
                // RefreshPanel waits for the panel to report bActive, so it runs only after the
                // panel is up.
                yield return Timing.WaitUntilTrue(() => UIManager.Instance.UIBuildPanel.bActive);
                UIManager.Instance.UIBuildPanel.RefreshPanel();
                // Pauses under the key placeRoadBlock; the GameResume after the loop uses the same
                // key.
                GameManager.Instance.GamePause("placeRoadBlock");
                // high light build drag
                roadBlockSprite.GetComponent<SpriteRenderer>().DOFade(0.2f, 0.2f).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);
                roadBlockSprite.gameObject.SetActive(true);
                // Lifetime 99 keeps the hint up; Update places it over the ghost sprite, 100 units
                // above it after SetInfo scales the offset.
                SetInfo(LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.TutorialOne}/{22}"), 99, roadBlockSprite, new Vector2(0, 100));
                while (BuildManager.Instance.PlacedBuildingsList.Find(b => b.id == EPropId.pi_roadBlock13_i && b.transform.position == roadBlockSprite.position) == null)
                {
                    // Each frame, a placed building of the card's kind with inCard set is removed
                    // unless it is a pi_roadBlock13_i on the ghost position, so only the guided
                    // placement stays.
                    var exist = BuildManager.Instance.PlacedBuildingsList.Find(b => b.id.IsSameKind(cardInfo.id) && b.inCard != null);
                    if (exist != null)
                    {
                        if (exist.id != EPropId.pi_roadBlock13_i || exist.transform.position != roadBlockSprite.position)
                        {
                            BuildManager.Instance.RemoveBuild(exist.transform);
                        }
                    }
                    yield return Timing.WaitForOneFrame;
                }
            
                roadBlockSprite.gameObject.SetActive(false);
                SetInfo(null);
            }
            yield return Timing.WaitForOneFrame;
        }

        // Runs whether the roadblock was placed or the fish deactivated first; it re-enables the
        // panel and resumes under the same key.
        UIManager.Instance.UIBuildPanel.SetActive(true);
        UIManager.Instance.UIBuildPanel.refreshBdBtn.gameObject.SetActive(true);
        UIManager.Instance.UIBuildPanel.RefreshPanel();
        GameManager.Instance.GameResume(false, "placeRoadBlock");
        
        // wait fish kill and wave fail
        yield return Timing.WaitUntilTrue(() => chestFish.GetComponent<HPComponent>().HP <= 0);
        // add new land (land)
        foreach (Transform t in hideLandList)
        {
            // Pieces positioned above y 1.5 stay hidden at this stage; only the lower ones return.
            if (t.transform.position.y > 1.5f)
            {
                continue;
            }
            t.gameObject.SetActive(true);
            // SetId(t) tags the punch tween with the transform, so it can be addressed by that id.
            t.DOPunchScale((Vector2.one * 0.1f).Vec3(), 0.25f, 3).SetId(t);
            // Each piece is expected to have children named land and wall holding Tilemaps; these
            // feed the cell tags for the restored area.
            LandManager.Instance.SetupLandCellTag(t.Find("land").GetComponent<UnityEngine.Tilemaps.Tilemap>(),
                t.Find("wall").GetComponent<UnityEngine.Tilemaps.Tilemap>(), t.position);
        }
        // set passable as Placement
        LandManager.Instance.UpdateTGSCellTag(new Vector3(-7.5f, 0.5f), 7, 7);
        // break wave
        yield return Timing.WaitForSeconds(1f);
        // With true, only the upper column block is retagged; the left row block keeps the tags
        // set by the restored land.
        HideLeftLandTGS(true);
        // Simulates a click on the next-wave button to start the next wave.
        UIManager.Instance.UINextWavePanel.transform.GetComponentInChildren<NextWaveBtn>().OnClicked();
        // wait half wall appear
        yield return Timing.WaitUntilTrue(() => LandManager.Instance.posBridgeDict.ContainsKey(new Vector3(0.5f, 15.5f)));
        // Same pattern as the earlier bridge: once it appears, it is hidden and the upper block is
        // retagged.
        hideLandList.Add(LandManager.Instance.posBridgeDict[new Vector3(0.5f, 15.5f)].transform);
        hideLandList.Last().gameObject.SetActive(false);
        HideLeftLandTGS(true);
        // wait fish near half wall
        yield return Timing.WaitUntilTrue(() => chestFish.gameObject.activeSelf);
        if (!bPlayedAdvance)
        {
            // assist point net
            yield return Timing.WaitUntilDone(ShowDialog(new string[]
            {
                LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.Dialogue}/{30}"),
                LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.Dialogue}/{31}")
            }, 
            new [] { EPortraitId.chestFishNormal, EPortraitId.assisitPoint}, 
            new []{true, false}));
        }
        
        // remove btn appear
        rmvBdBtn.gameObject.SetActive(true);
        // change cell tag to unpassable for top half
        List<Building> bdList = new List<Building>();
        // Collects pi_roadBlock13_n buildings left of x = 0; these are the ones the player must
        // remove.
        foreach (var bd in BuildManager.Instance.PlacedBuildingsList)
        {
            if (bd.transform.position.x >= 0) continue;
            if (bd.id != EPropId.pi_roadBlock13_n) continue;
            bdList.AddNew(bd);
        }
        // Every other building moves to layer 8 if it is on layer 22 or 8, and to layer 24
        // otherwise, then its cell tag is recomputed; the later recovery step puts nets back on
        // layer 22.
        foreach (var bd in BuildManager.Instance.PlacedBuildingsList)
        {
            if (bdList.Contains(bd)) continue;
            if (bd.gameObject.layer == 22 || bd.gameObject.layer == 8)
            {
                bd.gameObject.layer = 8;
            }
            else
            {
                bd.gameObject.layer = 24;
            }
            
            LandManager.Instance.UpdateTGSCellTag(bd);
        }
        
        //  Hand
        Sequence handClickSeq = DOTween.Sequence();
        // The hand starts active, so the first frame without a removal in progress takes the first
        // branch and points at the button.
        handTF.gameObject.SetActive(true);
        GameManager.Instance.GamePause($"removeBd");
        // Continues while every collected building is still established, and ends once any one of
        // them no longer is.
        while (bdList.Count(b => b.bEstablished) >= bdList.Count)
        {
            // The two branches flip state. When removal mode is off, the hand is hidden and the
            // button pulses. When removal mode is on, the hint and hand move to the first
            // collected building and the button pulse stops.
            if (!BuildManager.Instance.bRemovingBd && handTF.gameObject.activeSelf)
            {
                DOTween.Kill(handClickSeq);
                handTF.gameObject.SetActive(false);
                SetInfo(LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.TutorialOne}/{20}"), 99, rmvBdBtn, new Vector2(-130, 60));
                rmvBdBtn.DOScale(Vector3.one * 1.3f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetUpdate(true).SetId(rmvBdBtn);
            } else if (BuildManager.Instance.bRemovingBd && !handTF.gameObject.activeSelf)
            {
                var target = bdList[0].transform;
                SetInfo(LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.TutorialOne}/{21}"), 99, target, new Vector2(0, 100));
                DOTween.Pause(rmvBdBtn);
                // Pausing the pulse tween can leave the button enlarged, so its scale is reset by
                // hand.
                rmvBdBtn.localScale = Vector3.one;
                handTF.position = target.transform.position + Vector3.right * 0.5f;
                handTF.gameObject.SetActive(true);
                handClickSeq = DOTween.Sequence();
                // Each loop waits 0.25 s, then moves the hand's z to 0 over 0.75 s. The sprite is
                // set to handDown when the move starts and to handUp when the step completes, and
                // the sequence loops forever on unscaled time.
                handClickSeq.Append(handTF.DOMoveZ(0, 0.75f).SetDelay(0.25f).OnStart(() =>
                {
                    handTF.GetComponent<SpriteRenderer>().sprite = handDown;
                }));
                handClickSeq.OnStepComplete(() =>
                {
                    handTF.GetComponent<SpriteRenderer>().sprite = handUp;
                }).SetUpdate(true).SetId(handClickSeq).SetLoops(-1);
            }
            // wait rmv net
            yield return Timing.WaitForOneFrame;
        }
        // Resumes under the removeBd key used for the pause above, clears the hint and stops the
        // hand animation.
        GameManager.Instance.GameResume(false, $"removeBd");
        SetInfo(null);
        DOTween.Kill(handClickSeq);
        handTF.gameObject.SetActive(false);
        // wait fish kill and wave fail
        yield return Timing.WaitUntilTrue(() => chestFish.GetComponent<HPComponent>().HP <= 0);
        // add new land (right top)
        foreach (Transform t in hideLandList)
        {
            // This time every hidden piece returns, including the upper ones skipped earlier.
            t.gameObject.SetActive(true);
            t.DOPunchScale((Vector2.one * 0.1f).Vec3(), 0.25f, 3).SetId(t);
            LandManager.Instance.SetupLandCellTag(t.Find("land").GetComponent<UnityEngine.Tilemaps.Tilemap>(),
                t.Find("wall").GetComponent<UnityEngine.Tilemaps.Tilemap>(), t.position);
        }
        // recover nets' tag
        foreach (var bd in BuildManager.Instance.PlacedBuildingsList)
        {
            // Nets of either id go back to layer 22, and the tags of all buildings are recomputed
            // to match.
            if (bd.id == EPropId.pi_net_i || bd.id == EPropId.pi_net21_i)
            {
                bd.gameObject.layer = 22;
            }
            
            LandManager.Instance.UpdateTGSCellTag(bd);
        }
        // wave restart
        yield return Timing.WaitUntilTrue(() => !chestFish.gameObject.activeSelf);
        yield return Timing.WaitUntilTrue(() => chestFish.gameObject.activeSelf);

        if (!bPlayedAdvance)
        {
            yield return Timing.WaitUntilDone(ShowDialog(new string[]
            {
                LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.Dialogue}/{32}"),
                LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.Dialogue}/{33}"),
                LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.Dialogue}/{34}")
            }, new[]
            {
                EPortraitId.chestFishNormal, EPortraitId.assisitPoint,
                EPortraitId.assisitPoint
            }, new[] { true, false, false }));
        }

        // hint roadblock31 under net
        // wait roadblock31 before or under net
        while (BuildManager.Instance.PlacedBuildingsList.Find(b =>
                   b.id == EPropId.pi_roadBlock31_i &&
                   (b.transform.position == roadBlock31Sprite.position ||
                    b.transform.position == roadBlock31Sprite.position + Vector3.up ||
                    b.transform.position == roadBlock31Sprite.position + Vector3.down)) == null)
        {
            // Guidance and the pause start only once the fish's y drops below 16.
            if (chestFish.position.y < 16)
            {
                // Any pi_roadBlock31_i on the ghost position, or one unit above or below it,
                // satisfies both loops.
                GameManager.Instance.GamePause($"removeNet");
                roadBlock31Sprite.GetComponent<SpriteRenderer>().DOFade(0.2f, 0.2f).SetLoops(-1, LoopType.Yoyo)
                    .SetUpdate(true);
                roadBlock31Sprite.gameObject.SetActive(true);
                SetInfo(LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.TutorialOne}/{23}"), 99,
                    roadBlock31Sprite, new Vector2(0, 100));
                while (BuildManager.Instance.PlacedBuildingsList.Find(b =>
                           b.id == EPropId.pi_roadBlock31_i &&
                           (b.transform.position == roadBlock31Sprite.position ||
                            b.transform.position == roadBlock31Sprite.position + Vector3.up ||
                            b.transform.position == roadBlock31Sprite.position + Vector3.down)) == null)
                {
                    // Same pruning as the first roadblock step: card-placed buildings of the
                    // card's kind are removed unless they are a pi_roadBlock31_i on one of the
                    // three accepted positions.
                    var exist = BuildManager.Instance.PlacedBuildingsList.Find(b => b.id.IsSameKind(cardInfo.id) && b.inCard != null);
                    if (exist != null)
                    {
                        if (exist.id != EPropId.pi_roadBlock31_i
                            || (!(exist.transform.position == roadBlock31Sprite.position ||
                                  exist.transform.position == roadBlock31Sprite.position + Vector3.up ||
                                  exist.transform.position == roadBlock31Sprite.position + Vector3.down)))
                        {
                            BuildManager.Instance.RemoveBuild(exist.transform);
                        }
                    }
                    yield return Timing.WaitForOneFrame;
                }

                roadBlock31Sprite.gameObject.SetActive(false);
                SetInfo(null);
            }

            yield return Timing.WaitForOneFrame;
        }
        // Resumes under the removeNet key.
        GameManager.Instance.GameResume(false, $"removeNet");
    }


    /// <summary>
    /// Overwrites tags on two rectangular blocks of grid cells; CellGetAtPosition is given the
    /// cell-centre positions built below.
    /// </summary>
    protected void HideLeftLandTGS(bool onlyHideUp = false)
    {
        // major land
        for (int i = 0; i < 7; i++)
        {
            for (int j = 0; j < 14; j++)
            {
                // Covers x -2.5 to 3.5 and y 3.5 to 16.5. Only the bottom row (j = 0, y 3.5) gets
                // tag 14, and the rest get -1.
                var pos = new Vector3(-2.5f, 3.5f) + new Vector3(i, j, 0);
                LandManager.Instance.TGS.CellGetAtPosition(pos, true).tag = j <= 0 ? 14 : -1;
            }
        }

        // When onlyHideUp is true, the method stops after the upper block and leaves the left
        // block untouched.
        if (onlyHideUp)
        {
            return;
        }
        // bridge
        for (int i = 0; i < 14; i++)
        {
            for (int j = 0; j < 7; j++)
            {
                // Covers x -15.5 to -2.5 and y -2.5 to 3.5. Only the rightmost column (i = 13,
                // giving -15.5 + 13 = -2.5) gets tag 14, and the rest get -1.
                var pos = new Vector3(-15.5f, -2.5f) + new Vector3(i, j, 0);
                LandManager.Instance.TGS.CellGetAtPosition(pos, true).tag = i >= 13 ? 14 : -1;
            }
        }
    }

    /// <summary>
    /// Does not call base.Update; the clock bookkeeping is done here.
    /// </summary>
    protected override void Update()
    {
        if (infoPanel && infoPanel.gameObject.activeSelf && infoTarget)
        {
            // Converts the target's world position to screen space each frame and adds the
            // screen-scaled offset from SetInfo.
            infoPanel.transform.position = Camera.main.WorldToScreenPoint(infoTarget.position) + infoOffset;
        }
        // GameTime uses scaled time and pauses during game over or wave breaks; startSceneTime
        // always advances on unscaled time.
        if (!bGameOver & !WaveManager.Instance.breaking)
        {
            GameTime += UnityEngine.Time.deltaTime;
        }

        startSceneTime += UnityEngine.Time.unscaledDeltaTime;
    }

    /// <summary>
    /// bRight is indexed directly, so callers must pass it, and images too, with at least one
    /// entry. When images has fewer entries than dialogs, the later lines reuse the first portrait
    /// and its side.
    /// </summary>
    public IEnumerator<float> ShowDialog(string[] dialogs, EPortraitId[] images = null, bool[] bRight = null)
    {
        CutsceneManager.SetOnCutScene(true);
        CutsceneManager.SetCinematicView(true);
        // dialogue
        if (bRight[0])
        {
            CutsceneManager.SetDialogRightImg(images[0]);
        }
        else
        {
            CutsceneManager.SetDialogImg(images[0]);
        }
        CutsceneManager.SetDialogContent(dialogs[0]);
        float waittime = UnityEngine.Time.time;
        // The first line stays up for at least 0.5 s of scaled time, then advances on a click or
        // at 5 s after it appeared.
        yield return Timing.WaitUntilTrue(() => UnityEngine.Time.time - waittime> 0.5f);
        yield return Timing.WaitUntilTrue(() => UnityEngine.Input.GetMouseButtonDown(0) || UnityEngine.Time.time - waittime> 5f);
        for (var i = 1; i < dialogs.Length; i++)
        {
            CutsceneManager.SetDialogContent(dialogs[i]);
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
            else
            {
                if (bRight[0])
                {
                    CutsceneManager.SetDialogRightImg(images[0]);
                }
                else
                {
                    CutsceneManager.SetDialogImg(images[0]);
                }
            }
            waittime = UnityEngine.Time.time;
            // Waiting one frame keeps the click that advanced the previous line from also
            // advancing this one, since GetMouseButtonDown stays true for the whole frame of the
            // press.
            yield return Timing.WaitForOneFrame;
            yield return Timing.WaitUntilTrue(() => UnityEngine.Input.GetMouseButtonDown(0) || UnityEngine.Time.time - waittime> 5f);
        }
        
        // Clears the dialog and portrait, then turns off the cinematic view and cutscene mode in
        // the reverse order of setup.
        CutsceneManager.DisableInfo();
        CutsceneManager.DisableDialogImg();
        
        CutsceneManager.SetCinematicView(false);
        CutsceneManager.SetOnCutScene(false);
    }
    
    /// <summary>
    /// Calls with only a text argument, including SetInfo(null), resolve to this overload.
    /// </summary>
    protected void SetInfo(string text, float lifeTime = 0, Vector2 posRatio = default)
    {
        // Empty text or a panel already showing takes the reset branch: lifeTime 3, bActive true,
        // then the panel is hidden before being shown again.
        if (string.IsNullOrEmpty(text) || infoPanel.bShowing)
        {
            infoPanel.lifeTime = 3;
            infoPanel.bActive = true;
            infoPanel.SetActive(false);
        }
        if (lifeTime > 0)
        {
            infoPanel.lifeTime = lifeTime;
        }

        if (posRatio != default)
        {
            infoTarget = null;
            infoOffset = Vector2.zero.Vec3();
            var canvasRect = infoPanel.transform.parent.GetComponent<RectTransform>().sizeDelta;
            // The position is relative to the canvas centre. Example on an 849 by 478 canvas:
            // ratio (0.5, 0.5) gives (424.5, 239) - (424.5, 239) = (0, 0), and ratio (1, 1) gives
            // (424.5, 239).
            infoPanel.transform.localPosition =  Vector2.Scale(canvasRect, posRatio) - (canvasRect * 0.5f);
        }
        
        infoPanel.SetActive(true, text);
    }
    protected void SetInfo(string text, float lifeTime, Transform target, Vector2 offset = default)
    {
        if (string.IsNullOrEmpty(text) || infoPanel.bShowing)
        {
            infoPanel.lifeTime = 3;
            infoPanel.bActive = true;
            infoPanel.SetActive(false);
        }
        if (lifeTime > 0)
        {
            infoPanel.lifeTime = lifeTime;
        }
        
        var canvasRect = infoPanel.transform.parent.GetComponent<RectTransform>().sizeDelta;
        infoTarget = target;
        // Scales the offset from an 849 by 478 reference to the current screen. Example: on a 1698
        // by 956 screen, (0, 100) becomes (0, 200), which Update adds to the target's screen
        // point.
        offset.Scale(new Vector2(Screen.width / 849f, Screen.height / 478f));
        infoOffset = offset;
        infoPanel.SetActive(true, text);
    }

    public override IEnumerator<float> GameOver(bool gameClear = false)
    {
        if (gameClear)
        {
            // The closing dialog plays only on a clear, and only when the x of
            // maxEncounterAdvanceLv is at most this mission's advance.
            if (AdvanceManager.maxEncounterAdvanceLv.Value.x <= currentMission.advance)
            {
                yield return Timing.WaitUntilDone(ShowDialog(new string[]
                    {
                        LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.Dialogue}/{36}"),
                        LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.Dialogue}/{37}"),
                        LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.Dialogue}/{38}"),
                        LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/{ETranslateType.Dialogue}/{39}")
                    },
                    new[]
                    {
                        EPortraitId.chestFishNormal, EPortraitId.assisitPoint,
                        EPortraitId.assisitPoint, EPortraitId.assisitPoint
                    }, new[] { true, false, false, false }));
            }
        }
        
        // The flag is set on the shared tower-defense scene manager before the base routine runs,
        // and this routine finishes only when the base routine has.
        GameManager.Instance.SceneManager_TD.gameOverShowEnd = true;
        yield return Timing.WaitUntilDone(base.GameOver(gameClear));
    }
}

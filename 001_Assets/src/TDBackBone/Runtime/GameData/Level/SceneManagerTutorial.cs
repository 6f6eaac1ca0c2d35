/*
 * Runs the first tower-defense level as a scripted tutorial on top of SceneManagerTowerDefense.
 * When the base raises OnEnterTd, TutorialOne starts as a real-time MEC coroutine tied to this
 * GameObject; it hides most of the HUD, spawns scripted enemies and moves through steps by waiting
 * on clicks, timers and game-state polls. Pauses go through GamePause/GameResume pairs that share
 * a string key. ShowDialog and the SetInfo/DisableInfo helpers drive the cutscene dialog and the
 * info board, with text from GetText. The tutoLvPlayed flag is set in GameOver once a wave has
 * started; on later runs it skips the dialogs and the removal lesson, and a restart after failure
 * takes a short path that grants the rewards again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using MEC;
using ThinkingData.Analytics;
using UnityEngine;
using Object = UnityEngine.Object;


public class SceneManagerTutorial : SceneManagerTowerDefense
{
	protected override void Start()
	{
		base.Start();
		// Subscribes after base.Start, so the tutorial starts only when the base raises OnEnterTd.
		// OnDestroy removes the same handler.
		OnEnterTd += RunTutoCoroutine;
	}

	protected override void OnDestroy()
	{
		// Unsubscribes before base teardown so a late OnEnterTd cannot start a coroutine on a
		// destroyed scene.
		OnEnterTd -= RunTutoCoroutine;
		base.OnDestroy();
	}

	private void RunTutoCoroutine()
	{
		// CancelWith(gameObject) stops the coroutine when this GameObject is destroyed.
		// RealtimeUpdate keeps it stepping while timeScale is zero, which the many GamePause steps
		// need.
		Timing.RunCoroutine(TutorialOne().CancelWith(gameObject), Segment.RealtimeUpdate);
	}

	protected override void OnClearEnemyOfWave(int waveIndex)
	{
		base.OnClearEnemyOfWave(waveIndex);
		// Counts cleared waves for the analytics tag only. Example: the first clear gives 7 + 1 =
		// 8, so the tag is "8_wavePass", the next stage after "7_speedUpBtn".
		passedWave++;
		TDAnalytics.Track("tutorial_progress",
			new Dictionary<string, object> { { "tutorial_progress", (7 + passedWave).ToString() + "_wavePass" } });
	}

	/// <summary>
	/// Bool stored under the key "tutoLvPlayed" with a default of false. GameOver sets it once at
	/// least one wave has started. While it is true the intro dialogs and the building-removal
	/// lesson are skipped.
	/// </summary>
	private InstantlySaveLoadValue<bool> levelBeenPlayed = new InstantlySaveLoadValue<bool>("tutoLvPlayed", false);
	/// <summary>
	/// Starts at zero with each scene instance and is raised only in OnClearEnemyOfWave.
	/// </summary>
	private int passedWave;

	/// <summary>
	/// One dialog line plus the portrait to show. EPortraitId.none keeps the portrait that is
	/// already showing.
	/// </summary>
	internal struct DialogData
	{
		public string dialog;
		public EPortraitId portrait;

		public DialogData(string dialog, EPortraitId id)
		{
			this.dialog = dialog;
			portrait = id;
		}
	}

	/// <summary>
	/// Linear script of the whole lesson. Each yield waits for the player or for game state before
	/// the next step, so reordering steps changes what the player is asked to do and when.
	/// </summary>
	protected virtual IEnumerator<float> TutorialOne()
	{
		//wait for the team selection completed
		GameManager gm = GameManager.Instance;
		BuildManager bm = BuildManager.Instance;
		CutsceneManager cm = CutsceneManager.Instance;
		UIManager um = UIManager.Instance;
		var hand = InteractEventManager.Instance.handIndicator;
		var info = InteractEventManager.Instance.infoBoard;

		// All four conditions must hold: enough teams picked, team panel closed, game not paused,
		// and the land initialised. Otherwise the scripted spawns would happen under the selection
		// UI.
		yield return Timing.WaitUntilTrue(() => TeamManager.Instance.SelectedTeams.Count >= SelectTeamNum && !um.UITeamSelectPanel.bActive && Time.timeScale > 0f && LandManager.Instance.initCompleted);
		// Must run only after team selection has finished, which the wait above guarantees.
		gm.LoadTeamInfo();
		
		var btn = um.UIBuildPanel.transform.parent.FindDeepChild("BuildRemoveBtn");
		// On a first play the remove button stays hidden until the removal lesson shows it again.
		if(!levelBeenPlayed.Value)
			btn.gameObject.SetActive(false);
		var adv = AdvanceManager.maxEncounterAdvanceLv.Value;
		int _encounterAdvanceLv = adv.x;
		int advance = currentMission.advance;

		// Reused by both the restart path and the normal card step, so the same warrior card is
		// granted either way.
		var cardInfo = new FCardInfo(EPropId.pi_assemblyWarrior_i);
		//Tuto restarted in the middle
		if (currentMission.failCount > 0 && levelBeenPlayed.Value)
		{

			// Restart branch: the level failed before and has already been played once. The lesson
			// is skipped, and the same card, 14 coins, two shop rewards, skill and team are
			// granted directly.
			yield return Timing.WaitUntilTrue(() => Time.timeScale > 0 && HomeBaseController.Instance.col);

			//game restarts in the middle, the reward is given but player revert back, need to not allow the player to skip the teach
			yield return Timing.WaitUntilTrue(() => RefreshCount>0);
			// Waits for RefreshCount above zero before granting, so the grants land after that
			// refresh has happened at least once.
			AddCardToDeck(cardInfo, 1, 0);
			PlayerController.Instance.AddCoin(14);
			um.UIRewardPanel.SpawnReward(WaveManager.CreatePropIdData(EPropId.itr_majorBdShop_tuto), 0);
			um.UIRewardPanel.SpawnReward(WaveManager.CreatePropIdData(EPropId.itr_majorBdShop_tuto), 0);
			foreach (var reward in um.UIRewardPanel.AllActiveReward)
			{
				(reward as MajorShop).pssbleList = new List<EPropId>()
				{
					EPropId.pi_assemblyWarrior_i,
					EPropId.bd_stoneArtillery_i
				}; //needs to break its reference with the data, otherwise the first element will be deleted
				(reward as MajorShop).InitPickList();
			}

			// The skill and the warMaster team match what the full lesson adds in its skill step,
			// so both paths leave the player with the same loadout.
			SkillManager.Instance.AddSkill(ESkillId.crs_increaseSpdRange);
			TeamManager.Instance.SelectedTeams.AddNew(ETeamId.warMaster);
			// Ends the coroutine here; none of the HUD hiding below runs on this path.
			yield break;
		}

		var refreshBdBtn = um.UIBuildPanel.refreshBdBtn.transform;
		// Each hidden element is shown again at the step that teaches it: the refresh button after
		// the rewards, the next-wave panel before the first wave, the pause button and wave info
		// after removal, the speed button last.
		refreshBdBtn.gameObject.SetActive(false);
		var rightPanel = um.UIMapPanel.transform.parent.Find("UIRightPanel");
		var waveInfoText = um.UIMapPanel.transform.Find("WaveInfo");
		waveInfoText.gameObject.SetActive(false);
		var speedUpBtn = rightPanel.Find("SpeedUpBtn");
		speedUpBtn.gameObject.SetActive(false);
		um.UINextWavePanel.SetActive(false);
		um.UIMapPanel.SetActive(false);
		um.UILookAroundPanel.SetActive(false);
		um.UIBuildPanel.SetActive(false);
		um.UISkillPanel.SetActive(false);
		um.UIPauseBtn.gameObject.SetActive(false);
		// Adds the black screen to the placing panel's IndieIgnorePanel list before the black
		// screen is first shown.
		um.UIPlacingControlPanel.IndieIgnorePanel.AddNew(um.UIBlackScreenPanel);
		// Kept so the reward step can remove it with RemoveBuild once the first squad is cleared.
		var assemblyToBlack = gm.Spawn(EnemySpawner, new Vector3(14.5f, 0f));
		var enemyA = gm.Spawn(PropManager.GetPropGO(EPropId.enm_sea_shrimp_i), new Vector3(6f, 0.5f));
		// Spawns may finish loading over several frames; nothing below runs until loading is done.
		yield return Timing.WaitUntilTrue(() => !gm.loading);

		Transform enemyB = null;
		Transform enemyC = null;
		TDAnalytics.Track("tutorial_progress",
			new Dictionary<string, object> { { "tutorial_progress", "0_begin" } });
		if (!levelBeenPlayed.Value)
		{
			// Clears any old portrait, since the first dialog line uses EPortraitId.none and would
			// otherwise show it.
			CutsceneManager.DisableDialogImg();
			yield return Timing.WaitUntilDone(
				ShowDialog(3f,
					new DialogData(GetText(0), EPortraitId.none),
					new DialogData(GetText(1), EPortraitId.assistAstounded),
					new DialogData(GetText(2), EPortraitId.assisitThinking)));
		}
		yield return Timing.WaitForSeconds(2f);

		var pos = new Vector3(15f, 0f);
		// Both shrimps start at x = 15 with HP forced to 40.
		enemyB = gm.Spawn(PropManager.GetPropGO(EPropId.enm_sea_shrimp_i), pos);
		enemyB.GetComponent<HPComponent>().HP = 40f;

		enemyC = gm.Spawn(PropManager.GetPropGO(EPropId.enm_sea_shrimp_i), pos);
		enemyC.GetComponent<HPComponent>().HP = 40f;
		// Holds enemyC for 2 seconds so the two shrimps spread out instead of walking in a stack.
		enemyC.GetComponent<AIController>().AIPause();
		UpdateEx.DelayRun(2f, () => enemyC.GetComponent<AIController>().AIResume());

		um.UIMapPanel.SetActive(true);
		// Takes a fixed child path inside the map panel, so reordering that hierarchy breaks this
		// lookup.
		var countDown = um.UIMapPanel.transform.GetChild(0).GetChild(0).GetChild(1);
		SetInfo(GetText(3), new Vector2(0.5f, 0.35f));
		// Endless yoyo pulse on unscaled time, so it keeps running while paused. The id is the
		// Transform itself so DOTween.Kill(countDown) can stop it.
		countDown.DOScale(1.5f * Vector3.one, 0.5f).SetUpdate(true).SetLoops(-1, LoopType.Yoyo).SetId(countDown);

		// Waits for enemyA, spawned at x = 6, to be gone before explaining what happened.
		yield return Timing.WaitUntilTrue(() => !enemyA.gameObject.activeSelf);

		gm.GamePause("");
		SetInfo(GetText(4));
		yield return Timing.WaitUntilTrue(() => Input.GetMouseButtonDown(0));
		DOTween.Kill(countDown);
		// Killing a yoyo tween leaves whatever scale it reached, so the scale is reset by hand.
		countDown.localScale = Vector3.one;
		DisableInfo();
		gm.GameResume(false, "");

		TDAnalytics.Track("tutorial_progress",
			new Dictionary<string, object> { { "tutorial_progress", "1_homebaseHeart" } });
		if (!levelBeenPlayed.Value)
		{
			yield return Timing.WaitUntilDone(ShowDialog(3f,
				new DialogData(GetText(5), EPortraitId.assistAstounded2),
				new DialogData(GetText(6), EPortraitId.assisitSad)));
		}

		//homebase chat
		UIBlackScreenPanel blackPanel = um.UIBlackScreenPanel;
		// Index 0 makes the black panel the first sibling, so it draws beneath the other UI under
		// the same parent.
		blackPanel.transform.SetSiblingIndex(0);
		um.UIBlackScreenPanel.SetActive(true);
		info.GetComponent<CanvasGroup>().alpha = 1f;

		var coinimgT = um.UIBuildPanel.transform.FindDeepChild("CoinText");
		SetInfo(GetText(7), coinimgT, new Vector2(4f, 5f));
		// The card is added one frame before the build panel is shown and refreshed. Child 0 of
		// the panel's content is then used as that card's slot.
		AddCardToDeck(cardInfo, 1, 0);
		yield return Timing.WaitForOneFrame;

		um.UIBuildPanel.SetActive(true);
		um.UIBuildPanel.RefreshPanel();
		var cost = um.UIBuildPanel.content.GetChild(0).FindDeepChild("cost");
		// Paused under the "movingCard" key. The same key is resumed once the card has been
		// dragged out, paused again near the base, and resumed after placement.
		gm.GamePause("movingCard");
		yield return Timing.WaitUntilTrue(() => Input.GetMouseButtonDown(0));

		// Dragging is blocked during the long-press hint, so pressing on the card opens its detail
		// instead of starting a drag.
		PlayerController.Instance.disableDragCard = true;
		InteractEventManager.Instance.DisableHighLight();
		hand.SetTargetPos(cost.parent.position, Vector3.up * 0.5f, true);
		hand.gameObject.SetActive(true);
		hand.SwitchToLongPress();
		SetInfo(GetText(8));
		float waitTimeStamp = Time.unscaledTime;
		// Waits on unscaled time because the game is paused. After 5 real seconds the script moves
		// on even if the player never opened the detail.
		yield return Timing.WaitUntilTrue(() => DetailController.IsShowDetail() || Time.unscaledTime - waitTimeStamp > 5f);

		DisableInfo();
		hand.gameObject.SetActive(false);
		PlayerController.Instance.disableDragCard = false;
		// The drag hint waits until the detail view has closed, so the two hints never overlap.
		yield return Timing.WaitUntilTrue(() => !DetailController.IsShowDetail());

		SetInfo(GetText(9));
		hand.transform.position = cost.parent.position + Vector3.up * 0.5f;
		hand.gameObject.SetActive(true);
		hand.SwitchToDragUp();

		//drag the card
		while (!bm.newBuilding)
			yield return Timing.WaitForOneFrame;
		um.UIBlackScreenPanel.SetActive(false);
		hand.gameObject.SetActive(false);
		gm.GameResume(false, "movingCard");
		SetInfo(GetText(10), bm.newBuilding.transform, new Vector2(0f, 6f));
		um.UILookAroundPanel.SetActive(true);
		// Loops until a placed warrior assembly exists. The info board follows whether a building
		// is being held, so cancelling the drag hides it and picking it up again shows it.
		while (!bm.PlacedBuildingsList.Find((bd) => bd.id == EPropId.pi_assemblyWarrior_i))
		{
			if (bm.newBuilding && !info.gameObject.activeSelf)
				SetInfo(GetText(10), bm.newBuilding.transform, new Vector2(0f, 6f));
			if (!bm.newBuilding && info.gameObject.activeSelf)
				DisableInfo();
			// Once enemyB reaches x = 12.6 the game is paused under "movingCard" each frame until
			// placement, so the enemy cannot pass while the player is still placing.
			if (enemyB.position.x <= 12.6f)
				gm.GamePause("movingCard");
			yield return Timing.WaitForOneFrame;
		}

		gm.GameResume(false, "movingCard");
		TDAnalytics.Track("tutorial_progress",
			new Dictionary<string, object> { { "tutorial_progress", "2_cardUsing" } });
		yield return Timing.WaitForSeconds(1f);
		DisableInfo();
		if (!levelBeenPlayed.Value)
		{
			yield return Timing.WaitUntilDone(ShowDialog(0f,
				new DialogData(GetText(11), EPortraitId.assisitSurprise),
				new DialogData(GetText(12), EPortraitId.assisitNormal)));
			yield return Timing.WaitForSeconds(0.5f);
			SetInfo(GetText(13), new Vector2(0.5f, 0.3f));
			yield return Timing.WaitUntilTrue(() => !enemyB.gameObject.activeSelf);
			yield return Timing.WaitForSeconds(2.8f);
			DisableInfo();
		}

		//wait for the enemy clear
		enemyB.GetComponent<Enemy>().spawnCoin = 1;
		// Continues when either shrimp is gone, or when enemyB has passed x = 6 and has no entry
		// in SenderReciverDict.
		yield return Timing.WaitUntilTrue(() => !enemyB.gameObject.activeSelf
		                                        || !enemyC.gameObject.activeSelf
		                                        || (enemyB.position.x < 6f && !SenderReciverDict.ContainsKey(enemyB.GetComponent<HPComponent>())));
		yield return Timing.WaitForSeconds(1f);

		List<Transform> enemySquad = new List<Transform>();
		// Four melee enemies at x = 15.5, spawned 0.13 s apart, each dropping 3 coins.
		for (int i = 0; i < 4; i++)
		{
			var pos1 = new Vector3(15.5f, 0f);
			enemySquad.Add(gm.Spawn(PropManager.GetPropGO(EPropId.enm_sea_tetraodonMelee_i), pos1));
			enemySquad[i].GetComponent<Enemy>().spawnCoin = 3;
			yield return Timing.WaitForSeconds(0.13f);
		}

		yield return Timing.WaitUntilDone(ShowDialog(0f, new DialogData(GetText(14), EPortraitId.assistAstounded2)));


		// Waits until any squad member's HPComponent is a key in SenderReciverDict, or any key
		// belongs to a Prop with id sv_warrior_i.
		yield return Timing.WaitUntilTrue(() =>
			enemySquad.Any((e)=>SenderReciverDict.ContainsKey(e.GetComponent<HPComponent>()))
			|| SenderReciverDict.Any((kv)=>kv.Key.GetComponent<Prop>().id == EPropId.sv_warrior_i));
		gm.GamePause("teachskill");
		// Skill dragging is off during the explanation and long-press steps and is turned back on
		// before the drag demo.
		SkillManager.disableDrag = true;
		Transform skillPanel = um.UISkillPanel.transform.GetChild(0);

		//reset team info
		TeamManager.Instance.SelectedTeams.AddNew(ETeamId.warMaster);
		SkillManager.Instance.AddSkill(ESkillId.crs_increaseSpdRange);

		InteractEventManager.Instance.SetHighLight(skillPanel.rectTransform(), 0.3f);
		SetInfo(GetText(15), skillPanel, new Vector2(6f, -2f));

		yield return Timing.WaitUntilTrue(() =>  Input.GetMouseButtonDown(0));

		InteractEventManager.Instance.DisableHighLight();
		SetInfo(GetText(16));
		hand.gameObject.SetActive(true);
		hand.SetRectTarget(skillPanel.rectTransform());
		hand.SwitchToLongPress();
		waitTimeStamp = Time.unscaledTime;
		// Same long-press pattern as the card step: continues when the detail opens or after 5
		// real seconds.
		yield return Timing.WaitUntilTrue(() =>  DetailController.IsShowDetail() || Time.unscaledTime - waitTimeStamp > 5);

		DisableInfo();
		hand.gameObject.SetActive(false);
		SkillManager.disableDrag = false;
		yield return Timing.WaitUntilTrue(() => !DetailController.IsShowDetail());
		SetInfo(GetText(17), skillPanel, new Vector2(6f, -2f));
		hand.gameObject.SetActive(true);

		Servant warrior1;
		hand.SetRectTarget(null);
		hand.SwitchToLongPress();
		var seq= DOTween.Sequence();
		// First throws unless a warrior assembly is placed with at least one servant; the
		// placement loop above ensures the building exists.
		warrior1 = BuildManager.Instance.PlacedBuildingsList.
			Find((bd) => bd.id == EPropId.pi_assemblyWarrior_i).GetComponent<CraftBarrack>().containServants.First();
		// Loop: the hand sits on the skill panel for 0.35 s, moves to the warrior over 1 s, and
		// rests 0.5 s. The sequence-level SetUpdate(true) keeps the whole loop running while the
		// game is paused.
		seq.Append(hand.transform.DOScale(1f, 0.35f).SetUpdate(true).OnUpdate(()=>hand.transform.position =skillPanel.transform.position))
			.Append(hand.transform.DOMove(warrior1.transform.position, 1f).OnStart(()=>hand.SwitchToLongPress()))
			.Append(hand.transform.DOScale(1f, 0.5f).SetUpdate(true).OnUpdate(() => { })).OnStepComplete(() => { })
			.SetId(seq).SetLoops(-1).SetUpdate(true);
		seq.Play();
		// The skill entering cooldown is the signal that it was used. This ends the endless loop
		// so it can be killed.
		yield return Timing.WaitUntilTrue(() => SkillManager.Instance.SkillList[0].bCooldown);

		seq.Kill();
		bm.PlacedBuildingsList.Find((bd) => bd.id == EPropId.pi_assemblyWarrior_i).GetComponent<CraftBarrack>()
			.containServants[0].GetComponent<EnergyComponent>().ModEnergy(99f, false);
		TDAnalytics.Track("tutorial_progress",
			new Dictionary<string, object> { { "tutorial_progress", "3_useSkill" } });

		gm.GameResume(false, "teachskill");
		hand.gameObject.SetActive(false);
		DisableInfo();
		// activeInHierarchy also counts enemies disabled through a parent as cleared.
		yield return Timing.WaitUntilTrue(() => enemySquad.All((e)=>!e.gameObject.activeInHierarchy));

		//reward display
		yield return Timing.WaitUntilDone(ShowDialog(0f,
				new DialogData(GetText(18), EPortraitId.assisitSmile)));
		enemySquad.Clear();
		BuildManager.Instance.RemoveBuild(assemblyToBlack, false);
		um.UIRewardPanel.SpawnReward(WaveManager.CreatePropIdData(EPropId.itr_majorBdShop_tuto), 0);
		um.UIRewardPanel.SpawnReward(WaveManager.CreatePropIdData(EPropId.itr_majorBdShop_tuto), 0);
		// Two tutorial shop rewards get a fresh two-item pssbleList before InitPickList runs on
		// each.
		foreach (var reward in um.UIRewardPanel.AllActiveReward)
		{
			(reward as MajorShop).pssbleList = new List<EPropId>()
			{
				EPropId.pi_assemblyWarrior_i,
				EPropId.bd_stoneArtillery_i,
			}; //needs to break its reference with the data, otherwise the first element will be deleted
			(reward as MajorShop).InitPickList();
		}

		// Runs after InitPickList and replaces pssbleList again on every active MajorShop. The
		// is-check skips rewards of other types.
		foreach (var reward in um.UIRewardPanel.AllActiveReward)
		{
			if (reward is MajorShop)
				(reward as MajorShop).pssbleList = new List<EPropId>()
				{
					EPropId.pi_assemblyWarrior_i,
					EPropId.pi_assemblyArcher_i
				};
		}


		waitTimeStamp = Time.unscaledTime;
		// Each pass points the board at the first reward, then waits up to 3 real seconds for the
		// shop panel to open or the rewards to run out. If the player is idle, the clicking hand
		// is shown and the timer restarts. Example: after 3 idle seconds the hand appears, then
		// the pass waits for the shop panel to close.
		while (um.UIRewardPanel.AllActiveReward.Count > 0)
		{
			SetInfo(GetText(19), um.UIRewardPanel.transform.GetChild(0), new Vector2(0f, 3f));
			yield return Timing.WaitUntilTrue(() => um.UIMajorShopPanel.gameObject.activeSelf 
			                                        || um.UIRewardPanel.AllActiveReward.Count <= 0
			                                        || Time.unscaledTime - waitTimeStamp > 3f);
			if (um.UIMajorShopPanel.gameObject.activeSelf || um.UIRewardPanel.AllActiveReward.Count <= 0)
			{
				DisableInfo();
			}
			else
			{
				hand.SetRectTarget(um.UIRewardPanel.transform.GetChild(0).GetComponent<RectTransform>());
				hand.SwitchToClicker();
				hand.gameObject.SetActive(true);
				waitTimeStamp = Time.unscaledTime;
			}
			yield return Timing.WaitUntilTrue(() => !um.UIMajorShopPanel.gameObject.activeSelf);
		}

		hand.gameObject.SetActive(false);
		SetInfo(GetText(20), new Vector2(0.5f, 0.3f));
		yield return Timing.WaitForSeconds(0.5f);
		yield return Timing.WaitUntilTrue(() => Input.GetMouseButtonDown(0));
		SetInfo(GetText(21));
		// Skips a frame so the click that advanced the previous text is not read again;
		// GetMouseButtonDown stays true for that whole frame.
		yield return Timing.WaitForOneFrame;
		yield return Timing.WaitUntilTrue(() => Input.GetMouseButtonDown(0));
		yield return Timing.WaitForSeconds(0.1f);

		refreshBdBtn.gameObject.SetActive(true);
		SetInfo(GetText(22), refreshBdBtn, new Vector2(6f, 3f));
		yield return Timing.WaitForSeconds(0.3f);
		yield return Timing.WaitUntilTrue(() => Input.GetMouseButtonDown(0));
		// Same pulse pattern as the countdown: unscaled, endless yoyo, killed later by its
		// Transform id, then scale reset.
		refreshBdBtn.DOScale(Vector3.one * 1.3f, 0.5f).SetUpdate(true)
			.SetLoops(-1, LoopType.Yoyo)
			.SetId(refreshBdBtn);
		SetInfo(GetText(23), refreshBdBtn, new Vector2(6f, 3f));
		yield return Timing.WaitForOneFrame;
		yield return Timing.WaitUntilTrue(() => Input.GetMouseButtonDown(0));
		DisableInfo();
		DOTween.Kill(refreshBdBtn);
		refreshBdBtn.localScale = Vector3.one;
		TDAnalytics.Track("tutorial_progress",
			new Dictionary<string, object> { { "tutorial_progress", "4_getReward" } });

		um.UINextWavePanel.SetActive(true);
		SetInfo(GetText(24), um.UINextWavePanel.transform.GetChild(0), new Vector2(0f, 4f));
		var rect = um.UINextWavePanel.transform.GetChild(0).GetComponent<RectTransform>();
		waitTimeStamp = Time.unscaledTime;
		// While the next-wave button is not fully visible to the UI camera, a drag-left hint is
		// shown at screen centre every 2 real seconds, so the first hint comes 2 s after the board
		// appears.
		while (!rect.IsRectTransformFullyVisible(GameManager.Instance.UICamera))
		{
			yield return Timing.WaitUntilTrue(() =>  Time.unscaledTime - waitTimeStamp>2);
			hand.SetTarget(null);
			hand.SetTargetPos(Camera.main.ScreenToWorldPoint(new Vector3(Screen.width*0.5f, Screen.height*0.5f)), default(Vector3), true);
			hand.gameObject.SetActive(true);
			hand.SwitchToDragLeft();
			waitTimeStamp = Time.unscaledTime;
		}
		hand.SetTarget(rect);
		hand.gameObject.SetActive(true);
		hand.SwitchToClicker();
		// WaveCount reaching 1 means the player has started the first wave.
		yield return Timing.WaitUntilTrue(() => WaveManager.Instance.WaveCount >= 1);
		hand.gameObject.SetActive(false);

		//wait for enemy to reach the assemble
		TDAnalytics.Track("tutorial_progress",
			new Dictionary<string, object> { { "tutorial_progress", "5_beginFirstWave" } });
		DisableInfo();

		var bdToRmvPos = new Vector3(7.5f, 1f);
		// Looks for a building within 0.5 units of (7.5, 1). FirstOrDefault gives null when none
		// is there, and the lesson below is then skipped.
		var bdToRmv = BuildManager.Instance.PlacedBuildingsList.FirstOrDefault((bd) => (bd.transform.position - bdToRmvPos).magnitude < 0.5f);
		if (!levelBeenPlayed.Value && bdToRmv != null)
		{
			yield return Timing.WaitForSeconds(3f); //wait for textbox of last one disappeared
			um.UILookAroundPanel.disableMove = true;
			// Slows the world to a quarter of normal speed for the lesson; restored to 1 at its
			// end.
			gm.MultiplyTimeEffect(0.25f);
			SetInfo(GetText(25), new Vector2(0.5f, 0.3f));
			yield return Timing.WaitForSeconds(0.3f);
			yield return Timing.WaitUntilTrue(() => Input.GetMouseButtonDown(0));
			SetInfo(GetText(26), new Vector2(0.4f, 0.3f));
			btn.gameObject.SetActive(true);
			InteractEventManager.Instance.SetHighLight(btn.rectTransform(), 0.2f);
			// Waits for removal mode to be turned on through the highlighted button.
			yield return Timing.WaitUntilTrue(() => BuildManager.Instance.bRemovingBd);
			um.UILookAroundPanel.disableMove = false;
			btn.gameObject.SetActive(false);
			PlayerController.Instance.disableDragCard = true;
			SetInfo(GetText(27), new Vector2(0.5f, 0.3f));
			InteractEventManager.Instance.DisableHighLight();
			// Grid display is switched from the placed-building layer to only the target building.
			LandManager.Instance.HideGrid((int)LandManager.Instance.PlacedBuildLayer);
			LandManager.Instance.ShowGrid((LayerMask)0, bdToRmv);
			// Set to the building the player is asked to remove, then to the second target, and
			// cleared to null after both are gone.
			BuildManager.Instance.certainBdToRmv = bdToRmv.transform;
			hand.gameObject.SetActive(true);
			hand.SetTarget(bdToRmv.transform, new Vector3(1f, 0.5f));
			yield return Timing.WaitUntilTrue(() => !BuildManager.Instance.PlacedBuildingsList.Contains(bdToRmv));
			bdToRmvPos = new Vector3(7.5f, -1f);
			// Unlike the lookup above, First throws if no building sits within 0.5 units of (7.5,
			// -1).
			bdToRmv = BuildManager.Instance.PlacedBuildingsList.First((bd) => (bd.transform.position - bdToRmvPos).magnitude < 0.5f);
			LandManager.Instance.HideGrid((int)LandManager.Instance.PlacedBuildLayer);
			LandManager.Instance.ShowGrid((LayerMask)0, bdToRmv);
			BuildManager.Instance.certainBdToRmv = bdToRmv.transform;
			hand.SetTarget(bdToRmv.transform, new Vector3(1f, 0.5f));
			yield return Timing.WaitUntilTrue(() => !BuildManager.Instance.PlacedBuildingsList.Contains(bdToRmv));
			BuildManager.Instance.certainBdToRmv = null;
			btn.gameObject.SetActive(true);
			PlayerController.Instance.disableDragCard = false;
			SetInfo(GetText(28), btn , new Vector2(6f, -2f));
			hand.SetRectTarget(btn.rectTransform());
			// Waits until removal mode is turned off before restoring time and hiding the hints.
			yield return Timing.WaitUntilTrue(() => !BuildManager.Instance.bRemovingBd);
			gm.MultiplyTimeEffect(1f);
			hand.gameObject.SetActive(false);
			DisableInfo();
		}

		TDAnalytics.Track("tutorial_progress",
			new Dictionary<string, object> { { "tutorial_progress", "6_removeBd" } });
		yield return Timing.WaitForSeconds(1.5f);
		um.UIPauseBtn.gameObject.SetActive(true);

		waveInfoText.gameObject.SetActive(true);
		waveInfoText.transform.DOScale(Vector3.one * 1.3f, 0.5f).SetUpdate(true)
			.SetLoops(-1, LoopType.Yoyo)
			.SetId(waveInfoText);
		SetInfo(GetText(29), waveInfoText.transform, new Vector2(4, -1f));
		waitTimeStamp = Time.unscaledTime;

		// Moves on at the first click or after 3 real seconds, whichever comes first; the second
		// board waits up to 3.5 s.
		while (!Input.GetMouseButtonDown(0) && Time.unscaledTime - waitTimeStamp <= 3f)
			yield return Timing.WaitForOneFrame;
		DOTween.Kill(waveInfoText);
		waveInfoText.localScale = Vector3.one;
		SetInfo(GetText(30), waveInfoText.transform, new Vector2(4, -1f));
		yield return Timing.WaitForSeconds(0.3f);
		waitTimeStamp = Time.unscaledTime;

		while (!Input.GetMouseButtonDown(0) && Time.unscaledTime - waitTimeStamp <= 3.5f)
			yield return Timing.WaitForOneFrame;
		DisableInfo();
		yield return Timing.WaitForSeconds(3f);

		//show speed up button
		speedUpBtn.gameObject.SetActive(true);
		speedUpBtn.DOScale(Vector3.one * 1.5f, 0.5f).SetUpdate(true)
			.SetLoops(-1, LoopType.Yoyo)
			.SetId(speedUpBtn);
		SetInfo(GetText(31), speedUpBtn, new Vector2(-2f, -2f));
		yield return Timing.WaitForSeconds(0.5f);
		yield return Timing.WaitUntilTrue(() => Input.GetMouseButtonDown(0));
		DisableInfo();
		DOTween.Kill(speedUpBtn);
		speedUpBtn.localScale = Vector3.one;
		TDAnalytics.Track("tutorial_progress",
			new Dictionary<string, object> { { "tutorial_progress", "7_speedUpBtn" } });
		waitTimeStamp = Time.unscaledTime;
		hand.transform.position = cost.parent.position;
		hand.SetTarget(null);
		hand.SetTargetPos(cost.parent.position, Vector3.up * 0.5f, true);

		// Counts placed buildings with a non-null inCard. The hint repeats every 3 s while at most
		// one such building exists, no card is being dragged, and no more than one wave has
		// started. Example: one card building, nothing dragged, WaveCount 1 means the drag hint
		// keeps returning.
		while (BuildManager.Instance.PlacedBuildingsList.Sum((x) =>{ return x.inCard == null ? 0 : 1;} ) <= 1 
		       && BuildManager.Instance.newBuildingId == EPropId.none && WaveManager.Instance.WaveCount <= 1)
		{
			SetInfo(GetText(9), coinimgT, new Vector2(4f, 5f));
			hand.gameObject.SetActive(true);
			hand.SwitchToDragUp();
			yield return Timing.WaitUntilTrue(() => Time.unscaledTime - waitTimeStamp > 3f
			                                        || BuildManager.Instance.newBuildingId != EPropId.none || WaveManager.Instance.WaveCount >1);
			waitTimeStamp = Time.unscaledTime;
			hand.gameObject.SetActive(false);
			DisableInfo();
		}

		// Continues only after the second wave has started, even if the loop above ended because a
		// card was dragged.
		yield return Timing.WaitUntilTrue(() => WaveManager.Instance.WaveCount > 1);
		um.UIRewardPanel.SetActive(false);
		var bPos = new Vector3(22.5f, -1f);

		// First throws unless buildings exist within 0.5 units of (22.5, -1) and (22.5, 1). Both
		// get MaxHP and HP set to 15.
		var bpos1 = BuildManager.Instance.PlacedBuildingsList.First((bd) => (bd.transform.position - bPos).magnitude < 0.5f);
		bpos1.GetComponent<HPComponent>().MaxHP = 15f;
		bpos1.GetComponent<HPComponent>().HP = 15f;

		bPos = new Vector3(22.5f, 1f);
		var bpos0 = BuildManager.Instance.PlacedBuildingsList.First((bd) => (bd.transform.position - bPos).magnitude < 0.5f);
		bpos0.GetComponent<HPComponent>().MaxHP = 15f;
		bpos0.GetComponent<HPComponent>().HP = 15f;

		yield return Timing.WaitForSeconds(0.2f);
		// Moves the camera toward (22, 0.5); the waits around it let it settle before the board
		// appears.
		PlayerController.Instance.RunCameraAutoMove(5.5f, new Vector3(22f, 0.5f), 0.35f);
		yield return Timing.WaitForSeconds(0.4f);
		SetInfo(GetText(32), new Vector2(0.5f, 0.3f));
		yield return Timing.WaitForSeconds(0.3f);
		yield return Timing.WaitUntilTrue(() => Input.GetMouseButtonDown(0));
		// Shows the reward panel again, which was hidden when the second wave began.
		um.UIRewardPanel.SetActive(true);
		DisableInfo();
		hand.gameObject.SetActive(false);
	}

	private void SetCutscene(bool active)
	{
		if (active)
		{
			CutsceneManager.SetOnCutScene(true);
			return;
		}
		CutsceneManager.SetOnCutScene(false);
	}

	public override IEnumerator<float> GameOver(bool gameClear = false)
	{
		// Marks the level as played only if a wave was started, so quitting during the opening
		// steps keeps the full tutorial for the next run.
		if (!levelBeenPlayed.Value && WaveManager.Instance.WaveCount > 0)
			levelBeenPlayed.Value = true;
		if (gameClear)
		{
			// The closing dialog plays on a clear only while the x component of
			// maxEncounterAdvanceLv is zero or less.
			if (AdvanceManager.maxEncounterAdvanceLv.Value.x <= 0)
			{
				SetCutscene(true);
				yield return Timing.WaitUntilDone(ShowDialog(1f,
					new DialogData(GetText(33), EPortraitId.assisitSmile),
					new DialogData(GetText(34), EPortraitId.assisitNormal),
					new DialogData(GetText(35), EPortraitId.assisitThinking),
					new DialogData(GetText(36), EPortraitId.assisitNormal)));
				SetCutscene(false);
			}
			TDAnalytics.Track("tutorial_progress",
				new Dictionary<string, object> { { "tutorial_progress", "13_tutorialPass" } });
		}
		else
		{
			TDAnalytics.Track("tutorial_progress",
				new Dictionary<string, object> { { "tutorial_progress", "14_tutorialFail" } });
		}
		// Tutorial handling runs first; the base game-over flow runs after it, and this coroutine
		// finishes when the base one does.
		yield return Timing.WaitUntilDone(base.GameOver(gameClear));
	}

	public override void ChangeScene(EScene sceneName)
	{
		if (sceneName == EScene.camp_default)
		{
			// Sent under the "tutorial_progress" event name but with a "camp_progress" property,
			// only when going to camp_default.
			TDAnalytics.Track("tutorial_progress",
				new Dictionary<string, object> { { "camp_progress", "0_exitTuto" } });
		}
		base.ChangeScene(sceneName);
	}

	/// <summary>
	/// Needs at least one entry, since index 0 is read without a check. Time runs at a quarter of
	/// normal speed, and after pauseDelay real seconds the game pauses under "dialog" unless the
	/// dialog has already ended. Example: pauseDelay 3 gives 3 real seconds of slowed play, then a
	/// pause.
	/// </summary>
	internal IEnumerator<float> ShowDialog(float pauseDelay, params DialogData[] dialogDatas)
	{
		bool dialogEnd = false;
		if (pauseDelay >= 0f)
		{
			GameManager.Instance.MultiplyTimeEffect(0.25f);
			// The dialogEnd check stops a delayed pause from firing after a short dialog has
			// already finished and resumed.
			UpdateEx.DelayRun(pauseDelay, () => { if (!dialogEnd) GameManager.Instance.GamePause("dialog"); },
				UpdateEx.UpdateType.Default, UpdateEx.TimeType.Unscaled);
		}

		CutsceneManager.SetCinematicView(true);
		if (dialogDatas[0].portrait != EPortraitId.none)
		{
			CutsceneManager.SetDialogAnim(dialogDatas[0].portrait);
		}

		CutsceneManager.SetDialogContent(dialogDatas[0].dialog);
		var waittime = Time.unscaledTime;
		// Clicks are ignored for the first half real second, so a click from the step before
		// cannot skip the first line.
		yield return Timing.WaitUntilTrue(() => Time.unscaledTime - waittime > 0.5f);
		yield return Timing.WaitUntilTrue(() => Input.GetMouseButtonDown(0));
		for (var i = 1; i < dialogDatas.Length; i++)
		{
			CutsceneManager.SetDialogContent(dialogDatas[i].dialog);
			if (dialogDatas[i].portrait != EPortraitId.none)
				CutsceneManager.SetDialogAnim(dialogDatas[i].portrait);
			// One frame between lines, so the click that showed a line does not also skip it.
			yield return Timing.WaitForOneFrame;
			yield return Timing.WaitUntilTrue(() => Input.GetMouseButtonDown(0));
		}

		// Set before cleanup so any delayed pause still pending does nothing.
		dialogEnd = true;
		CutsceneManager.DisableInfo();
		CutsceneManager.DisableDialogImg();
		CutsceneManager.SetCinematicView(false);
		if (pauseDelay >= 0f)
		{
			GameManager.Instance.MultiplyTimeEffect(1f);
			GameManager.Instance.GameResume(false, "dialog");
		}
	}

	protected void SetInfo(string text, Vector2 posRatio = default)
	{
		// A zero vector counts as "no position", so the board keeps its last position; (0, 0)
		// itself cannot be requested.
		if (posRatio != default)
			InteractEventManager.Instance.SetInfoBoardPos(posRatio.x, posRatio.y);
		InteractEventManager.Instance.SetInfoBoardText(text);
	}

	private void DisableInfo()
	{
		InteractEventManager.Instance.DisableInfoBoard();
	}

	/// <summary>
	/// Polls the condition once per frame and hides the info board the first time it returns true.
	/// </summary>
	private IEnumerator<float> DisableInfoByCondition(Func<bool> condition)
	{
		while (!condition())
			yield return Timing.WaitForOneFrame;
		DisableInfo();
	}

	protected string GetText(int i)
	{
		// Builds a localization term from the enum name and index. Example: 3 gives
		// "Tutorial/encounter0/3".
		return LocalizationManager.GetTermTranslation($"{ETranslateType.Tutorial}/encounter0/{i}");
	}

	/// <summary>
	/// Anchors the board to a UI or world Transform with an offset instead of a screen ratio. The
	/// text is set before the target.
	/// </summary>
	protected void SetInfo(string text, Transform targetUI, Vector2 offset)
	{
		InteractEventManager.Instance.SetInfoBoardText(text);
		InteractEventManager.Instance.SetInfoBoardTarget(targetUI, offset);
	}
}

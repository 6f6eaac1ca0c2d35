/*
 * Enemy prop that, on death, spawns its contents and any configured coins and gives one experience
 * point to an NPC killer. Enemies that have a director controller also react to cutscenes. All
 * handlers are subscribed in OnEnable and removed in OnDisable, so each subscription is paired
 * with its removal.
 */
using Framework;
using HotFix.Misc;
using UnityEngine;
using UnityEngine.Events;

public class Enemy : Prop
{
	[HideInInspector]
	public int spawnWave = -1;

	[HideInInspector]
	public Transform spawner;

	public int decHeart = 1;

	[HideInInspector]
	public int spawnCoin = 0;

	#region Getter

	HPComponent _hpComp;

	/// <summary>
	/// Caches the HPComponent on first access, and fetches it again if the cached one has been
	/// destroyed.
	/// </summary>
	public HPComponent hpComp
	{
		get
		{
			if (!_hpComp)
			{
				_hpComp = GetComponent<HPComponent>();
			}

			return _hpComp;
		}
	}

	DirectorController directorCtrl;

	#endregion Getter

	public int buildVersion;

	private new void OnEnable()
	{
		if (hpComp)
		{
			hpComp.OnDie += HpComp_OnDie;
		}

		if (!directorCtrl)
		{
			directorCtrl = GetComponent<DirectorController>();
		}

		if (directorCtrl)
		{
			CutsceneManager.Instance.OnCutsceneBegin += OnCutsceneBegin;
			CutsceneManager.Instance.OnCutsceneEnd += OnCutsceneEnd;
		}
	}

	private new void OnDisable()
	{
		// The wave index returns to its -1 "unassigned" value whenever the enemy is disabled.
		spawnWave = -1;
		if (hpComp)
		{
			hpComp.OnDie -= HpComp_OnDie;
		}
		
		if (directorCtrl)
		{
			CutsceneManager.Instance.OnCutsceneBegin -= OnCutsceneBegin;
			CutsceneManager.Instance.OnCutsceneEnd -= OnCutsceneEnd;
		}
	}

	private void OnCutsceneBegin()
	{
		// Only the cutscene driven by this enemy's own director fades the music down to 0.4.
		if (CutsceneManager.Instance.directorCtrl != directorCtrl) { return; }
		AudioManager.Instance.FadeMusicToCutscene(0.4f);
	}

	private void OnCutsceneEnd()
	{
		// Unlike the begin handler, this one has no director check. Every subscribed enemy hides
		// its first child canvas (inactive ones included), re-enables its collider and restores
		// the music.
		transform.GetComponentInChildren<Canvas>(true)?.gameObject.SetActive(false);
		GetComponent<Collider2D>().enabled = true;
		AudioManager.Instance.FadeMusicToCutscene(1f);
	}

	public void HpComp_OnDie(FHitInfo info)
	{
		SpawnContains();
		if (spawnCoin > 0)
		{
			SpawnCoin(spawnCoin);
		}

		// A default hit info or a missing sender grants no experience.
		if (info != default(FHitInfo) && info.sender)
		{
			info.sender.GetComponent<NPC>()?.AddExp(1);
		}
	}

	public void SpawnCoin(int num = 1)
	{
		ItemManager.Instance.SpawnItem(EPropId.misc_coin, transform.position, Vector3.up, num);
	}
}

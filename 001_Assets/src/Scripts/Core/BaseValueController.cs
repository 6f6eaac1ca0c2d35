/*
 * Scales its object's max HP and attack through two long-lived buffs. Their values are recomputed
 * on enable and at the start of every wave, from encounter difficulty and wave number. The buffs
 * are removed before each recompute and added back after, so one instance is never added twice.
 */
using UnityEngine;
using UnityEngine.Events;

public class BaseValueController : MonoBehaviour
{
	public bool useTdMod;

	public AnimationCurve ovrdEctHpModCurve;

	public AnimationCurve ovrdEctAtkModCurve;

	public bool useWaveMod;

	public bool ovrdWaveMod;

	public AnimationCurve ovrdWaveHpModCurve;

	public AnimationCurve ovrdWaveAtkModCurve;

	private FBuff atkDmgBf;

	private FBuff maxHpBf;

	private void OnEnable()
	{
		// Outside tower-defense scenes, nothing is applied or subscribed.
		if (!(GameManager.Instance.SceneManager_TD == null))
		{
			if (maxHpBf != null)
			{
				GetComponent<BuffComponent>()?.RemoveBuff(maxHpBf);
			}
			else
			{
				// Created on first enable and reused on later ones.
				maxHpBf = new FBuff();
				maxHpBf.id = EBuffId.basebf_maxHpScale;
				maxHpBf.duration = 999f;
			}
			if (atkDmgBf != null)
			{
				GetComponent<BuffComponent>()?.RemoveBuff(atkDmgBf);
			}
			else
			{
				atkDmgBf = new FBuff();
				atkDmgBf.id = EBuffId.basebf_atkMod;
				atkDmgBf.duration = 999f;
			}
			CalculateBuffValue();
			GetComponent<BuffComponent>()?.AddBuff(maxHpBf);
			GetComponent<BuffComponent>()?.AddBuff(atkDmgBf);
			WaveManager.Instance.OnBeginNextWave += OnBeginWave;
		}
	}

	private void OnDisable()
	{
		GetComponent<BuffComponent>()?.RemoveBuff(maxHpBf);
		GetComponent<BuffComponent>()?.RemoveBuff(atkDmgBf);
		WaveManager.Instance.OnBeginNextWave -= OnBeginWave;
	}

	private void OnBeginWave()
	{
		GetComponent<BuffComponent>()?.RemoveBuff(maxHpBf);
		GetComponent<BuffComponent>()?.RemoveBuff(atkDmgBf);
		CalculateBuffValue();
		GetComponent<BuffComponent>()?.AddBuff(maxHpBf);
		GetComponent<BuffComponent>()?.AddBuff(atkDmgBf);
	}

	private void CalculateBuffValue()
	{
		maxHpBf.val = 1f;
		atkDmgBf.val = 1f;
		if (GameManager.Instance.SceneManager_TD == null)
		{
			return;
		}
		int waveCount = WaveManager.Instance.WaveCount;
		SceneManagerTowerDefense sceneManager_TD = GameManager.Instance.SceneManager_TD;
		AdvanceManager instance = AdvanceManager.Instance;
		if (useTdMod && instance != null)
		{
			// Encounter factor: a positive scene override wins, otherwise the AdvanceManager curve
			// at the mission's advance.
			maxHpBf.val *= ((sceneManager_TD.ovrdHpMod <= 0f) ? instance.encounterHpCurve.Evaluate(sceneManager_TD.currentMission.advance) : sceneManager_TD.ovrdHpMod);
			atkDmgBf.val *= ((sceneManager_TD.ovrdAtkMod <= 0f) ? instance.encounterAtkCurve.Evaluate(sceneManager_TD.currentMission.advance) : sceneManager_TD.ovrdAtkMod);
		}
		else
		{
			// Also reached when useTdMod is set but no AdvanceManager exists; these curves assign
			// the value rather than multiply it.
			int advance = GameManager.Instance.SceneManager_TD.currentMission.advance;
			maxHpBf.val = ovrdEctHpModCurve.Evaluate(advance);
			atkDmgBf.val = ovrdEctAtkModCurve.Evaluate(advance);
		}
		if (!useWaveMod)
		{
			return;
		}
		// The wave factor comes from the object's own curves when overridden, otherwise from the
		// level preset.
		if (ovrdWaveMod)
		{
			maxHpBf.val *= ovrdWaveHpModCurve.Evaluate(waveCount);
			atkDmgBf.val *= ovrdWaveAtkModCurve.Evaluate(waveCount);
			return;
		}
		// Example: an encounter factor of 1.5 and a preset HP multiplier of 2 for this wave give
		// maxHpBf.val 3.
		maxHpBf.val *= sceneManager_TD.currentMission.selectedLevelPreset.GetHpMul(waveCount);
		atkDmgBf.val *= sceneManager_TD.currentMission.selectedLevelPreset.GetAtkMul(waveCount);
	}
}

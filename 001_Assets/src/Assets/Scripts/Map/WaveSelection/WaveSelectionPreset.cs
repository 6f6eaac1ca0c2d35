/*
 * Designer-edited preset that picks the curses and the two reward options offered between waves.
 * Curse counts come from per-wave curves plus a pseudo-random extra curse, and the per-wave
 * override dictionaries replace random picks. Reward pools are drawn by weight, and
 * SetRewardsWeight derives those weights from live BuildManager, HomeBaseController, BuffManager
 * and SkillManager state, so those singletons must exist when rewards are rolled. Extra rewards
 * from curses and the periodic extraRewards are appended onto the two options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using DG.Tweening;
using I2.Loc;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

[CreateAssetMenu(fileName = "WaveSelectionPreset", menuName = "ScriptableObjects/WaveSelectionPreset")]
public class WaveSelectionPreset : SerializedScriptableObject
{
	//key: wave index (become 1 after current wave complete); value: total complete count
	public Dictionary<int, int> cursePerWaveDict = new();
	//key: wave index (become 1 after current wave complete); value: rewards
	public Dictionary<int, List<FPropNum>> curseRewardWaveDict = new();
	
	public List<RewardSet> rewardSetPool;
	public List<RewardSet> bossRewardSetPool;
	/// <summary>
	/// Per-wave reward overrides. On a boss wave, the boss dictionary wins when both dictionaries
	/// hold that wave.
	/// </summary>
	public Dictionary<int, List<RewardSet>> ovrdWaveReward;
	public Dictionary<int, List<RewardSet>> ovrdBossWaveReward;
	/// <summary>
	/// Per-wave fixed curse. When a wave has an entry, GetCurseCount returns 1, and GetCurse and
	/// GetMultiCurses return this stored instance instead of a clone.
	/// </summary>
	public Dictionary<int, Curse> ovrdWaveCurse;
	/// <summary>
	/// Pools for the extra rewards that curses grant; the boss variant is used on boss waves.
	/// </summary>
	public List<RewardSet> rewardSetPoolForCurse;
	public List<RewardSet> bossRewardSetPoolForCurse;
	
	[Tooltip("major card shop spawn weight of all major cards' count")]
	public AnimationCurve majorCardShopWeightCurve;
	[Tooltip("card remover spawn weight of all cards' count")]
	public AnimationCurve cardRemoverWeightCurve;
	[Tooltip("treasure shop spawn weight of treasure count")]
	public AnimationCurve treasureShopWeightCurve;
	[Tooltip("homebase shop spawn weight of heart damage")]
	public AnimationCurve homebaseRprWeightCurve;
	
	[Space(10)]
	public List<Curse> cursePool;
	/// <summary>
	/// Evaluated at the wave index: the integer part is the curse count and the fractional part is
	/// the chance of one more.
	/// </summary>
	public AnimationCurve curseSelectionCountCurve;
	public AnimationCurve bossCurseSelectionCountCurve;
	public bool bSelectCursePreNextWaveBegin = false;

	public AnimationCurve rwdNumModCurve;
	public float bossWaveRwdNumMod;

	public List<FMission.PropIdData> extraRewards;
	public int extraRwdWaveInterval;

	/// <summary>
	/// Example: if the curve gives 2.3 at this wave, the result is 2, or 3 when the pseudo-random
	/// roll passed 0.3 succeeds. A missing curve, or a value at or below 0, yields 0.
	/// </summary>
	public int GetCurseCount(int waveIndex, bool bossWave)
	{
		if (ovrdWaveCurse != null && ovrdWaveCurse.ContainsKey(waveIndex))
		{
			return 1;
		}
		int result = 0;
		if (bossWave)
		{
			if (bossCurseSelectionCountCurve == null)
			{
				return 0;
			}
			float evalResult = bossCurseSelectionCountCurve.Evaluate(waveIndex);
			if (evalResult <= 0)
			{
				return 0;
			}
			bool bGetExtraCurse = PseudoRandomManager.GetPseudoResult("tryGetExtraCurse".GetHashCode(), 
				evalResult - (int)evalResult);
			result = (int)evalResult + (bGetExtraCurse ? 1 : 0);
		}
		else
		{
			if (curseSelectionCountCurve == null)
			{
				return 0;
			}
			float evalResult = curseSelectionCountCurve.Evaluate(waveIndex);
			if (evalResult <= 0)
			{
				return 0;
			}
			bool bGetExtraCurse = PseudoRandomManager.GetPseudoResult("tryGetExtraCurseBoss".GetHashCode(), 
				evalResult - (int)evalResult);
			result = (int)evalResult + (bGetExtraCurse ? 1 : 0);
		}
		return result;
	}

	/// <summary>
	/// Returns num curses. With an override, these are num references to the one stored curse;
	/// otherwise they are Clone() results of random picks from cursePool.
	/// </summary>
	public List<Curse> GetMultiCurses(int waveIndex, int num)
	{
		var curses = new List<Curse>();
		if (ovrdWaveCurse != null && ovrdWaveCurse.ContainsKey(waveIndex))
		{
			for (int i = 0; i < num; i++)
			{
				curses.Add(ovrdWaveCurse[waveIndex]);
			}
		}
		else
		{
			foreach (var curse in cursePool?.RandomItems(num))
			{
				curses.Add(curse.Clone());
			}
		}
		return curses;
	}

	public Curse GetCurse(int waveIndex)
	{
		if (ovrdWaveCurse != null && ovrdWaveCurse.ContainsKey(waveIndex))
		{
			return ovrdWaveCurse[waveIndex];
		}
		
		// The ?. covers the whole chain, so a null cursePool returns null.
		var curse =  cursePool?.RandomItem().Clone();
		return curse;
	}

	/// <summary>
	/// Builds two option lists. Each of the first curseExtraRwdCnt options also gets one extra
	/// weighted draw from the curse reward pool.
	/// </summary>
	public List<List<FMission.PropIdData>> GetRewardOptions(int waveIndex, bool bossWave, int curseExtraRwdCnt)
	{
		var result = new List<List<FMission.PropIdData>>();
		List<RewardSet> ovrdRwdPool = null;
		List<RewardSet> currentPool = null;
		if (ovrdWaveReward != null && ovrdWaveReward.ContainsKey(waveIndex))
		{
			ovrdRwdPool = ovrdWaveReward[waveIndex];
		}

		if (bossWave && ovrdBossWaveReward != null && ovrdBossWaveReward.ContainsKey(waveIndex))
		{
			ovrdRwdPool = ovrdBossWaveReward[waveIndex];
		}

		//curse额外奖励
		var extraWeights = new List<float>();
		if (curseExtraRwdCnt > 0)
		{
			if (bossWave)
			{
				SetRewardsWeight(bossRewardSetPoolForCurse, ref extraWeights);
			}
			else
			{
				SetRewardsWeight(rewardSetPoolForCurse, ref extraWeights);
			}
		}
		
		// With two or more override sets, both options come from those sets and the method returns
		// early, so the periodic extraRewards are not added on this path.
		if (ovrdRwdPool != null && ovrdRwdPool.Count >= 2)
		{
			currentPool = ovrdRwdPool.RandomItems(2);
			result.Add(WaveManager.CreatePropIdData(currentPool[0].rewards));
			result.Add(WaveManager.CreatePropIdData(currentPool[1].rewards));
			for (int i = 0; i < curseExtraRwdCnt; i++)
			{
				List<EPropId> rewards = null;
				if (bossWave)
				{
					rewards = bossRewardSetPoolForCurse.RandomItemsByWeight(1, extraWeights)[0].rewards;
				}
				else
				{
					rewards = rewardSetPoolForCurse.RandomItemsByWeight(1, extraWeights)[0].rewards;
				}
				result[i].AddRange(WaveManager.CreatePropIdData(rewards));
			}
			return result;
		}
		
		var weights = new List<float>();
		List<RewardSet> pool = null;
		if (bossWave)
		{
			pool = bossRewardSetPool;
		}
		else
		{
			pool = rewardSetPool;
		}
		SetRewardsWeight(pool, ref weights);
		currentPool = pool.RandomItemsByWeight(2, weights);
		// A single override set fills the first option. The second option is the first weighted
		// pick that differs from it; for example, picks [A, B] with override A give B.
		if (ovrdRwdPool != null && ovrdRwdPool.Count == 1)
		{
			result.Add(WaveManager.CreatePropIdData(ovrdRwdPool[0].rewards));
			var propIdList = WaveManager.CreatePropIdData(currentPool.FirstOrDefault(r => r != ovrdRwdPool[0]).rewards);
			result.Add(propIdList);
		}
		else
		{
			result.Add(WaveManager.CreatePropIdData(currentPool[0].rewards));
			result.Add(WaveManager.CreatePropIdData(currentPool[1].rewards));
		}

		// result extraReward
		for (int i = 0; i < curseExtraRwdCnt; i++)
		{
			List<EPropId> rewards = null;
			if (bossWave)
			{
				rewards = bossRewardSetPoolForCurse.RandomItemsByWeight(1, extraWeights)[0].rewards;
			}
			else
			{
				rewards = rewardSetPoolForCurse.RandomItemsByWeight(1, extraWeights)[0].rewards;
			}
			// The draw goes to option i, so a single extra reward augments only the first option.
			result[i].AddRange(WaveManager.CreatePropIdData(rewards));
		}

		// Example: an interval of 3 adds extraRewards to both options at waves 3, 6 and 9. The !=
		// 0 check keeps the modulo from dividing by zero.
		if (extraRewards != null && extraRwdWaveInterval != 0 && waveIndex % extraRwdWaveInterval == 0)
		{
			result[0].AddRange(extraRewards);
			result[1].AddRange(extraRewards);
		}
		
		return result;
	}

	/// <summary>
	/// Produces one weight per set, in pool order, by summing a score for each reward in the set
	/// and then flooring the total at 0.
	/// </summary>
	private void SetRewardsWeight(List<RewardSet> rewardPool, ref List<float> weights)
	{
		var bm = BuildManager.Instance;
		var count = bm.MajorCardGetTimes + bm.PublicCardGetTimes / 2;
		var heartDamage = HomeBaseController.Instance.MaxHeart - HomeBaseController.Instance.Heart;
		foreach (var rewardSet in rewardPool)
		{
			var weight = 0.0f;
			foreach (var rwd in rewardSet.rewards)
			{
				switch (rwd)
				{
					case EPropId.itr_majorBdShop_infinite:
					case EPropId.itr_majorBdShop_infiniteBoss:
					case EPropId.itr_minorBdShop_infinite:
						weight += majorCardShopWeightCurve.Evaluate(count);
						break;
					case EPropId.itr_homebaseRprShop:
						weight += homebaseRprWeightCurve.Evaluate(heartDamage);
						break;
					case EPropId.itr_majorMinorRemover:
						weight += cardRemoverWeightCurve.Evaluate(count);
						break;
					case EPropId.itr_treasureSupply_infinite:
					case EPropId.itr_treasureSupply_infiniteBoss:
						weight += treasureShopWeightCurve.Evaluate(BuffManager.Instance.OwnedTreasureBuff.Count);
						break;
					case EPropId.itr_infntSkillShop:
					case EPropId.itr_infntSkillShop_tuto:
						// Skill shops score 1 only when at least 3 skill upgrades are valid.
						weight += SkillManager.GetValidUpgradeCount() < 3 ? 0 : 1;
						break;					
					default:
						// Any other reward adds a flat 1. For example, a set holding a repair shop
						// scoring 0.5 plus one plain reward weighs 1.5.
						weight++;
						break;
				}
			}
			weights.Add(Mathf.Max(0, weight));
		}
	}
}

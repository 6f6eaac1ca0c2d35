/*
 * DanceTower ties this tower to a magic circle through its MagicCircleDot. When the circle
 * activates with this dot as its lead, the energy bar and the area-attack spawn offset move to the
 * circle, and the energy component is switched on. Deactivation or disabling switches it off
 * again. Spine attacks give atkRcvEnergy to the lead dot's energy. A player skill inside the
 * circle refills the lead by this tower's MaxEnergy only when this tower is the lead. Area-attack
 * projectiles are placed on the circle and sized to it.
 */
using UnityEngine;

public class DanceTower : MonoBehaviour
{
	/// <summary>
	/// Id of the spine attack action whose projectile spawns add energy to the lead.
	/// </summary>
	int spineAtkId = 2;
	public float atkRcvEnergy = 10;

	/// <summary>
	/// Filled in Awake from the same GameObject, so it is hidden from the inspector.
	/// </summary>
	[HideInInspector]
	public MagicCircleDot magicCircleDot;

	EnergyComponent energyComp;
	AIController aiCtrl;
	AIActionAttack attackAction;
	AIActionSpineAttack spineAttackAction;

	BuffComponent buffComp;
	int atkActionId;

	private void Awake()
	{
		magicCircleDot = GetComponent<MagicCircleDot>();
		energyComp = GetComponent<EnergyComponent>();

		aiCtrl = GetComponent<AIController>();
		spineAttackAction = aiCtrl.GetActionById(spineAtkId) as AIActionSpineAttack;
		spineAttackAction.OnSpawnAtkProp += OnSpineAttack;
		attackAction = aiCtrl.GetActionById(atkActionId) as AIActionAttack;
		attackAction.OnSpawnAtkProp += OnSpawnAtkSpRng;


		buffComp = GetComponent<BuffComponent>();
		buffComp.OnAddBuff += OnAddBuff;
		buffComp.OnRemoveBuff += OnRemoveBuff;
		magicCircleDot.OnActivateMagicCircle += OnMagicCircleActivate;
		magicCircleDot.OnDeactivateMagicCircle += OnMagicCircleDeactivate;
		magicCircleDot.OnSkillInsideCircle += OnSkillInSideMagicCircle;
	}

	private void OnDestroy()
	{
		if (spineAttackAction != null)
		{
			spineAttackAction.OnSpawnAtkProp -= OnSpineAttack;
		}
		attackAction.OnSpawnAtkProp -= OnSpawnAtkSpRng;

		buffComp.OnAddBuff -= OnAddBuff;
		buffComp.OnRemoveBuff -= OnRemoveBuff;
		magicCircleDot.OnActivateMagicCircle -= OnMagicCircleActivate;
		magicCircleDot.OnDeactivateMagicCircle -= OnMagicCircleDeactivate;
		magicCircleDot.OnSkillInsideCircle -= OnSkillInSideMagicCircle;
	}

	private void OnDisable()
	{
		// Turning the energy component off here matches what circle deactivation does.
		energyComp.enabled = false;
	}

	void OnAddBuff(FBuff buff, BuffComponent buffComp)
	{

	}

	void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
	{

	}

	void OnMagicCircleActivate(MagicCircleDot dot)
	{
		if (dot.leadActivateDot == magicCircleDot)
		{
			// 设置血条和特效位置
			energyComp.SliderOffset += magicCircleDot.magicCircle.position - transform.position + Vector3.down;
			attackAction.SpawnOffset = magicCircleDot.magicCircle.position - transform.position;

			// 激活血量计算
			energyComp.enabled = true;
		}
	}

	void OnMagicCircleDeactivate(MagicCircleDot dot)
	{
		// 关闭扣血
		energyComp.enabled = false;
	}

	void OnSkillInSideMagicCircle(PlayerSkill skill)
	{
		if (magicCircleDot.leadActivateDot && magicCircleDot.leadActivateDot == magicCircleDot)
		{
			// 大建筑作为唯一宿主才回复血量
			magicCircleDot.leadActivateDot.GetComponent<EnergyComponent>().ModEnergy(energyComp.MaxEnergy, true);
		}
	}

	void OnSpineAttack(AttackProp atkProp)
	{
		// 攻击触发回复血量
		if (magicCircleDot.leadActivateDot)
		{
			// Energy goes to the lead dot's EnergyComponent, which may belong to another tower
			// rather than this one.
			magicCircleDot.leadActivateDot.GetComponent<EnergyComponent>().ModEnergy(atkRcvEnergy, false);
		}
	}

	private void OnSpawnAtkSpRng(AttackProp atkProp)
	{
		// 固定范围伤害的位置
		atkProp.transform.position = magicCircleDot.magicCircle.position;
		atkProp.transform.localScale = magicCircleDot.magicCircle.localScale; // 范围伤害跟随法阵变大
	}
}

/*
 * Turns full energy into an invisibility buff and empty energy into its removal, and keeps the
 * unit's stats in step with that state. Awake hooks the energy and buff component events and
 * OnDestroy unhooks them; Start adds the charge bonus to recovery speed and prepares the invisible
 * buff. Entering invisibility removes that bonus, spawns an effect and applies the damage and
 * speed offset buffs if their totals are positive. Card buffs change the bonus and those totals,
 * rebuilding the applied buff by remove, modify and re-add.
 */
using Framework.MonoPool;
using Sirenix.OdinInspector;
using UnityEngine;

public class MistShadowUnit : SerializedMonoBehaviour
{
    public GameObject enterIvsbFx;
    
    private float baseAtkDmgPctgOffsetByIvsb;
    private float baseAtkSpdPctgOffsetByIvsb;

    /// <summary>
    /// Recovery bonus applied only while visible; e.g. 8 plus a recharge card buff of 2 gives 10.
    /// </summary>
    public float energyChargeSpd = 8;
    
    private FBuff invisibleBuff;
    
    private BuffComponent buffComp;
    private EnergyComponent energyComp;
    
    /// <summary>
    /// Looked up once on first use, then served from the cached field.
    /// </summary>
    private BuffComponent BuffComp => (buffComp != null) ? buffComp : (buffComp = GetComponent<BuffComponent>());
    private EnergyComponent EnergyComp => (energyComp != null) ? energyComp : (energyComp = GetComponent<EnergyComponent>());
    
    #region 隐性Buff

    /// <summary>
    /// Built lazily with a 999 duration; its val is the running total of attack speed card offsets.
    /// </summary>
    private FBuff spdBf
    {
        get
        {
            if(_spdBf == null)
            {
                _spdBf = new();
                _spdBf.id = EBuffId.basebf_baseAtkSpdPctgOffset;
                _spdBf.duration = 999;
            }
            return _spdBf;
        }
        set
        {
            _spdBf = value;
        }        
    }
    private FBuff _spdBf;
    /// <summary>
    /// Same pattern as spdBf, totalling attack damage card offsets.
    /// </summary>
    private FBuff dmgBf
    {
        get
        {
            if (_dmgBf == null)
            {
                _dmgBf = new();
                _dmgBf.id = EBuffId.basebf_baseAtkPctgOffset;
                _dmgBf.duration = 999;
            }
            return _dmgBf;
        }
        set
        {
            _dmgBf = value;
        }
    }

    private FBuff _dmgBf;
    #endregion
    
    public bool IsInvisible => isInvisible;

    private bool isInvisible;

    private void Awake()
    {
        EnergyComp.OnEnergyFull += OnEnergyFull;
        EnergyComp.OnEnergyEmpty += OnEnergyEmpty;
        BuffComp.OnAddBuff += OnAddBuff;
        BuffComp.OnRemoveBuff += OnRemoveBuff;
    }

    private void OnDestroy()
    {
        EnergyComp.OnEnergyFull -= OnEnergyFull;
        EnergyComp.OnEnergyEmpty -= OnEnergyEmpty;
        BuffComp.OnAddBuff -= OnAddBuff;
        BuffComp.OnRemoveBuff -= OnRemoveBuff;
    }

    void Start()
    {
        EnergyComp.EnergyRecoverSpeed += energyChargeSpd;
        
        // If no template buff exists, invisibleBuff stays null and the duration setup is skipped.
        invisibleBuff = BuffManager.Instance.GetBuffById(EBuffId.bf_invisible)?.Clone();
        if (invisibleBuff == null)
        {
            return;
        }
        invisibleBuff.duration = 999; //由能量模块控制自动取消
    }
    
    
    #region 【能量组件操作】
    public void OnEnergyFull()
    {
        BuffComp.AddBuff(invisibleBuff);
    }

    public void OnEnergyEmpty()
    {
        BuffComp.RemoveBuff(invisibleBuff);
    }
    #endregion 【能量组件操作】
    
    
    #region 【隐身操作】
    private void OnAddBuff(FBuff buff, BuffComponent comp)
    {
        if (buff.id == EBuffId.bf_invisible)
        {
            // Takes back the bonus Start added, so charging slows while invisible; OnRemoveBuff
            // returns it.
            EnergyComp.EnergyRecoverSpeed -= energyChargeSpd;
            isInvisible = true;
            
            // The effect is placed at the unit plus the prefab's own offset and parented to this
            // transform.
            GameManager.Instance.Spawn(enterIvsbFx, transform.position + enterIvsbFx.transform.position, transform);

            // Offsets are applied only when a positive total has built up.
            if (spdBf.val > 0)
                BuffComp.AddBuff(spdBf);

            if (dmgBf.val > 0)
                BuffComp.AddBuff(dmgBf);

        }
        else if (buff.id == EBuffId.cardbf_invisibleRcvEnergyOffset)
        {
            energyChargeSpd += buff.val;
            // While invisible, only the stored bonus changes; the full new amount is re-added on
            // exit, so nothing is counted twice.
            EnergyComp.EnergyRecoverSpeed += isInvisible ? 0 : buff.val;
        }
        else if (buff.id == EBuffId.cardbf_atkOffsetByIvsb)
        {
            // Removed before changing val so the re-added buff carries the new total, e.g. 0.1
            // plus 0.2 gives 0.3.
            BuffComp.RemoveBuff(dmgBf);
            dmgBf.val += buff.val;
            if (IsInvisible)
                BuffComp.AddBuff(dmgBf);
        }
        else if (buff.id == EBuffId.cardbf_atkSpdOffsetByIvsb)
        {
            BuffComp.RemoveBuff(spdBf);
            spdBf.val += buff.val;
            if (IsInvisible)
                BuffComp.AddBuff(spdBf);

        }
    }


    private void OnRemoveBuff(FBuff buff, BuffComponent bfComp)
    {
        if (buff.id == EBuffId.bf_invisible)
        {
            EnergyComp.EnergyRecoverSpeed += energyChargeSpd;
            isInvisible = false;

            // Mirrors the positive checks used when the offsets were added.
            if (spdBf.val > 0)
                BuffComp.RemoveBuff(spdBf);

            if (dmgBf.val > 0)
                BuffComp.RemoveBuff(dmgBf);
        }
        else if (buff.id == EBuffId.cardbf_invisibleRcvEnergyOffset)
        {
            energyChargeSpd -= buff.val;
            // Matches the add branch, so visible speed drops at once while invisible speed waits
            // for exit.
            EnergyComp.EnergyRecoverSpeed -= isInvisible ? 0 : buff.val;
        }
        else if (buff.id == EBuffId.cardbf_atkOffsetByIvsb)
        {
            BuffComp.RemoveBuff(dmgBf);
            dmgBf.val -= buff.val;
            // The offset comes back only if a positive total remains; e.g. 0.3 minus 0.3 leaves it
            // off.
            if (IsInvisible && dmgBf.val > 0)
                BuffComp.AddBuff(dmgBf);
        }
        else if (buff.id == EBuffId.cardbf_atkSpdOffsetByIvsb)
        {
            BuffComp.RemoveBuff(spdBf);
            spdBf.val -= buff.val;
            if (IsInvisible && spdBf.val > 0)
                BuffComp.AddBuff(spdBf);
        }
    }

    #endregion 【隐身操作】
}

/*
 * Gives a prop a set of related prop ids that share one level, plus a table of per-level stats
 * scaled from its HP and attack components. The levelInfos getter creates the table on first
 * access and fills it through SetupLvComp. SetupLvComp links the prop with its crafted prop, its
 * rotation variants and a few fixed pairs, and adds back-links on the other props. currentLv reads
 * the level lazily from team card levels, matching the prop's own id or any related id. Its setter
 * copies the value into each related prop's LevelComponent.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using System.Linq;

public class LevelComponent : SerializedMonoBehaviour
{
    private List<FLvInfo> _levelInfos;
    public List<FLvInfo> levelInfos
    {
        get
        {
            if (_levelInfos == null)
            {
                _levelInfos = new List<FLvInfo>();
                SetupLvComp();
            }
            return _levelInfos;
        }
    }
    protected Prop _prop;
    public Prop prop
    {
        get
        {
            if (!_prop)
            {
                _prop = GetComponent<Prop>();
            }
            return _prop;
        }
    }
    public void SetupLvComp()
    {
        var craftBarrack = GetComponent<CraftBarrack>();
        if (craftBarrack)
        {
            prop.relatedProp.Clear();
            // A craft barrack's related set is replaced by the first key of its PropTimeNumDict.
            prop.relatedProp.AddNew(craftBarrack.PropTimeNumDict.First().Key);
        }

        foreach (var r in prop.relatedProp)
        {
            PropManager.GetProp(r).relatedProp.AddNew(prop.id);
        }

        EPropId eRot = prop.id;
        // Follows the rotation chain, skipping the prop's own id: starting at A with A→B→C→D→E,
        // the ids B, C and D are added, and E is reached after the fourth rotation but not added.
        for (int i = 0; i < 4; i++)
        {
            if (eRot != prop.id)
            {
                GetComponent<LevelComponent>().prop.relatedProp.AddNew(eRot);
            }
            var rotateProp = PropManager.GetRotateProp(eRot, false);
            if (rotateProp)
            {
                eRot = rotateProp.id;
            }
        }

        // Fixed pairs are linked both ways; the phoenix tower and egg cases return here, before
        // the level table is built.
        if (prop.id == EPropId.bd_phoenixTower_i)
        {
            prop.relatedProp.AddNew(EPropId.sv_phoenix_i);
            PropManager.GetProp(EPropId.sv_phoenix_i).relatedProp.AddNew(EPropId.bd_phoenixTower_i);
            return;
        }
        else if (prop.id == EPropId.bd_Egg_i)
        {
            prop.relatedProp.AddNew(EPropId.pi_assemblyEgg_i);
            prop.relatedProp.AddNew(EPropId.sv_eggSv_i);
            PropManager.GetProp(EPropId.pi_assemblyEgg_i).relatedProp.AddNew(EPropId.bd_Egg_i);
            PropManager.GetProp(EPropId.sv_eggSv_i).relatedProp.AddNew(EPropId.bd_Egg_i);
            return;
        }
        else if (prop.id == EPropId.pi_assemblySRobot_iii)
        {
            prop.relatedProp.AddNew(EPropId.sv_sRobot_ii);
            prop.relatedProp.AddNew(EPropId.sv_sRobot_iii);
            PropManager.GetProp(EPropId.sv_sRobot_ii).relatedProp.AddNew(EPropId.pi_assemblySRobot_iii);
            PropManager.GetProp(EPropId.sv_sRobot_iii).relatedProp.AddNew(EPropId.pi_assemblySRobot_iii);
        }
        else if (prop.id == EPropId.pi_assemblyCommander_i)
        {
            prop.relatedProp.AddNew(EPropId.ssv_commanderSidekick_i);
            PropManager.GetProp(EPropId.sv_commander_i).relatedProp.AddNew(EPropId.ssv_commanderSidekick_i);
            PropManager.GetProp(EPropId.ssv_commanderSidekick_i).relatedProp.AddNew(EPropId.pi_assemblyCommander_i);
            PropManager.GetProp(EPropId.ssv_commanderSidekick_i).relatedProp.AddNew(EPropId.sv_commander_i);
        }

        // Reached only when no case above returned, so phoenix tower and egg props keep an empty
        // table; the list must already exist, which the levelInfos getter ensures before calling.
        _levelInfos.Clear();
        HPComponent hPComponent = GetComponent<HPComponent>();
        AIController aIController = GetComponent<AIController>();
        if (hPComponent || aIController)//建筑取建模血量 或者 tank虚拟怪 取tank血量
        {
            // Eleven entries, index 0 to 10, each adding 50% of the base value, e.g. MaxHP 200 at
            // index 4 gives 200 * (1 + 2) = 600; attack speed is not scaled. With neither
            // component present the table stays empty.
            for (int i = 0; i <= 10; i++)
            {
                FLvInfo info = new FLvInfo();
                if (hPComponent)
                {
                    info.maxHp = hPComponent.MaxHP * (1 + 0.5f * i);
                }
                if (aIController)
                {
                    info.baseAtk = aIController.BaseAtk * (1 + 0.5f * i);
                    info.baseAtkSpd = aIController.BaseAtkSpd;
                }
                _levelInfos.Add(info);
            }
        }
    }

    public class FLvInfo
    {
        public float maxHp;
        public float baseAtk;
        public float baseAtkSpd;
    }

    /// <summary>
    /// -1 marks a level that has not been read yet.
    /// </summary>
    [NonSerialized] protected int _currentLv = -1;
    public int currentLv
    {
        get
        {
            if (_currentLv < 0 && GameManager.Instance && TeamManager.Instance && TeamManager.Instance.TeamInfoDict != null)
            {
                foreach (var kTeam in TeamManager.Instance.TeamInfoDict)
                {
                    // The break only leaves the inner loop, so a match in a later team overwrites
                    // an earlier one; a negative stored level leaves _currentLv below zero and the
                    // lookup runs again on the next read.
                    foreach (var kp in kTeam.Value.cardLvDict)
                    {
                        if (kp.Key == prop.id || prop.relatedProp.Contains(kp.Key))
                        {
                            _currentLv = kp.Value.Value;
                            break;
                        }
                    }
                }
            }
            // Simulated training reports at least level 8 without storing it.
            if (GameManager.Instance && GameManager.Instance.SceneManager_TD && GameManager.Instance.SceneManager_TD.MissionType == EMissionType.simulateTraining
                && _currentLv < 8)
            {
                return 8;
            }
            return _currentLv;
        }
        set
        {
            _currentLv = value;
            foreach (var p in prop.relatedProp)
            {
                // Writes the field rather than the setter, so the copy goes only one step and does
                // not spread through the related props' own related sets.
                if (PropManager.GetProp(p).GetComponent<LevelComponent>()._currentLv != _currentLv)
                {
                    PropManager.GetProp(p).GetComponent<LevelComponent>()._currentLv = _currentLv;
                }
            }
        }
    }

}

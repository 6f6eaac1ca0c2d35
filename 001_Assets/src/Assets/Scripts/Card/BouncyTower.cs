/*
 * Runs a drone-summoning tower and keeps its drones in step with its own buffs. Each new servant
 * gets the team's current skin sprite and a copy of all the tower's buffs. Buffs added later are
 * forwarded to existing servants and recorded per servant in ssvBuffDict, so that removal takes
 * back only what was forwarded. The drone cap is maxDroneNum plus the extra-drone buff count, and
 * Update lets energy recover only while the servant count is under that cap.
 */
using System.Collections.Generic;
using System.Linq;
using HexTech;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

public class BouncyTower : SerializedMonoBehaviour {
    public int maxDroneNum = 3;

    /// <summary>
    /// Keyed by a team's currentSkin; a skin with no entry makes the indexer throw when a servant
    /// spawns.
    /// </summary>
    public Dictionary<string, Sprite> droneSkinDict = new Dictionary<string, Sprite>();

    private int droneNumOffset;

    private Dictionary<BuffComponent, List<FBuff>> ssvBuffDict = new Dictionary<BuffComponent, List<FBuff>>();

    private int summonActionId = 1;

    private Master master;

    private EnergyComponent energyComp;

    private BuffComponent buffComp;

    private AIController aiCtrl;

    private AIActionSpineSummon summonAction;

    private void Awake() {
        energyComp = GetComponent<EnergyComponent>();
        
        buffComp = GetComponent<BuffComponent>();
        if (buffComp) {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }
        
        master = GetComponent<Master>();
        if (master) {
            master.OnSpawnSSV += OnSPawnSSV;
        }

        aiCtrl = GetComponent<AIController>();
                
        if (aiCtrl) {
            summonAction = aiCtrl.GetActionById(summonActionId) as AIActionSpineSummon;
        }
    }

    private void OnDestroy() {
        if (buffComp) {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }

        if (master) {
            master.OnSpawnSSV -= OnSPawnSSV;
        }
    }

    private void OnEnable() {
        droneNumOffset = 0;
    }

    private void OnSPawnSSV(SServant ssv) {
        ETeamId team = TeamManager.Instance.GetTeamByCard(GetComponent<Prop>().id);
        if (TeamManager.Instance.TeamInfoDict.TryGetValue(team, out var info)) {
            ssv.GetComponentInChildren<SpriteRenderer>().sprite = droneSkinDict[info.currentSkin];
        }
        ssv.GetComponent<BuffComponent>().AddAllBuffFromComp(buffComp, false);
    }

    private void OnAddBuff(FBuff buff, BuffComponent buffComp) {
        ssvBuffDict ??= new Dictionary<BuffComponent, List<FBuff>>();

        foreach (SServant ssv in master.sservants) {
            // The indexer on the next lines needs an entry for this servant's BuffComponent to
            // exist.
            ssvBuffDict.AddOrDiscard(ssv.GetComponent<BuffComponent>(), new List<FBuff>());
            // Servants that already hold the buff are skipped, so it is not applied twice.
            if (!ssv.GetComponent<BuffComponent>().InBuff.Contains(buff)) {
                ssvBuffDict[ssv.GetComponent<BuffComponent>()].Add(ssv.GetComponent<BuffComponent>()?.AddBuff(buff));
            }
        }

        if (buff.id == EBuffId.cardbf_bouncyTowerExtraDrone) {
            droneNumOffset++;
            // Switching to the summon action at once lets the raised cap be filled.
            aiCtrl.SetCurrentAction(summonAction);
        }
    }

    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp) {
        foreach (SServant ssv in master.sservants) {
            if (ssvBuffDict.TryGetValue(ssv.GetComponent<BuffComponent>(), out List<FBuff> buffList) &&
                buffList.Contains(buff)) {
                ssv.GetComponent<BuffComponent>().RemoveBuff(buff);
                buffList.Remove(buff);
            }
        }

        if (buff.id == EBuffId.cardbf_bouncyTowerExtraDrone) {
            droneNumOffset--;
            // Only the newest servant is killed, and only once per removal. With maxDroneNum 3 and
            // one extra drone, removal lowers the cap from 4 to 3, and four servants become three.
            if (master.sservants.Count > maxDroneNum + droneNumOffset) {
                master.sservants.Last().GetComponent<HPComponent>().InstantKill(false);
            }
        }
    }

    private void Update() {
        if (!aiCtrl.bAIEnable) {
            energyComp.bHideSlider = true;
            energyComp.BAutoRecover = false;
            return;
        }
        
        // The checks on bHideSlider make these switches happen only when the state changes, not
        // every frame.
        if(master.sservants.Count < maxDroneNum + droneNumOffset && energyComp.bHideSlider) {
            energyComp.bHideSlider = false;
            energyComp.BAutoRecover = true;
        }
        else if (master.sservants.Count >= maxDroneNum + droneNumOffset && !energyComp.bHideSlider) {
            energyComp.bHideSlider = true;
            energyComp.BAutoRecover = false;
        }
    }
}

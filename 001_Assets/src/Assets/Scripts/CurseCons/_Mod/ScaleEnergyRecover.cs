/*
 * Two curse modifiers each put a scaling buff on every building's BuffComponent while the curse is
 * active: one buff scales energy recovery and the other scales energy cost. CurseBegin adds one
 * buff to each placed building, records it in addedBuff and subscribes to the building establish
 * and unestablish events so later buildings get one too. CurseEnd unsubscribes and removes each
 * recorded buff whose component still exists. Both methods return early when there is no
 * BuildManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public sealed class ScaleEnergyRecover : CurseMod
{
    public float scale;

    Dictionary<BuffComponent, FBuff> addedBuff;

    public override List<string> GetValues()
    {
        // Shows the scale as a percent change from 1, ignoring direction: scale 0.8 gives
        // |-0.2|*100 = "20", and 1.25 gives "25".
        return new() { Mathf.Round(Mathf.Abs(scale - 1) * 100).ToString() };
    }

    public override void CurseBegin()
    {
        if (BuildManager.Instance == null)
            return;
        // The map is created here because Clone copies only scale, so a clone's map stays null
        // until its curse begins.
        addedBuff ??= new();
        Building.OnBdEstablished += OnEstablishBuilding;
        Building.OnBdUnestablished += OnUnestablishBuilding;

        foreach (var b in BuildManager.Instance.PlacedBuildingsList)
        {
            AddBuff(b.GetComponent<BuffComponent>());
        }
    }

    public override void CurseEnd()
    {
        if (BuildManager.Instance == null)
            return;
        Building.OnBdEstablished -= OnEstablishBuilding;
        Building.OnBdUnestablished -= OnUnestablishBuilding;

        foreach (var (b, buff) in addedBuff)
        {
            if (b != null)
                b.RemoveBuff(buff);
        }
        // Clearing the map lets the same instance begin again without trying to remove buffs it
        // already removed.
        addedBuff.Clear();
    }

    void OnEstablishBuilding(Building building) { if (building.TryGetComponent<BuffComponent>(out var comp)) AddBuff(comp); }

    /// <summary>
    /// This only stops tracking the component, so CurseEnd will not remove that building's buff.
    /// </summary>
    void OnUnestablishBuilding(Building building) { if (building.TryGetComponent<BuffComponent>(out var comp)) addedBuff.Remove(comp); }

    void AddBuff(BuffComponent buffComp)
    {
        if (buffComp == null)
            return;
        var buff = new FBuff { id = EBuffId.basebf_energyRcvMod, val = scale, duration = 999 };
        buffComp.AddBuff(buff);
        // The map holds one entry per component, so a second AddBuff on the same component
        // replaces the entry and only the latest buff is removed at the end.
        addedBuff[buffComp] = buff;
    }

    public override CurseMod Clone()
    {
        return new ScaleEnergyRecover { scale = scale };
    }
}




public sealed class ScaleEnergyCost : CurseMod
{
    public float scale;

    Dictionary<BuffComponent, FBuff> addedBuff;

    public override List<string> GetValues()
    {
        return new() { Mathf.Round(Mathf.Abs(scale - 1) * 100).ToString() };
    }

    public override void CurseBegin()
    {
        if (BuildManager.Instance == null)
            return;
        addedBuff ??= new();
        Building.OnBdEstablished += OnEstablishBuilding;
        Building.OnBdUnestablished += OnUnestablishBuilding;

        foreach (var b in BuildManager.Instance.PlacedBuildingsList)
        {
            AddBuff(b.GetComponent<BuffComponent>());
        }
    }

    public override void CurseEnd()
    {
        if (BuildManager.Instance == null)
            return;
        Building.OnBdEstablished -= OnEstablishBuilding;
        Building.OnBdUnestablished -= OnUnestablishBuilding;

        foreach (var (b, buff) in addedBuff)
        {
            if (b != null)
                b.RemoveBuff(buff);
        }
        addedBuff.Clear();
    }

    void OnEstablishBuilding(Building building) { if (building.TryGetComponent<BuffComponent>(out var comp)) AddBuff(comp); }

    void OnUnestablishBuilding(Building building) { if (building.TryGetComponent<BuffComponent>(out var comp)) addedBuff.Remove(comp); }

    void AddBuff(BuffComponent buffComp)
    {
        if (buffComp == null)
            return;
        var buff = new FBuff { id = EBuffId.basebf_energyCostScale, val = scale, duration = 999 };
        buffComp.AddBuff(buff);
        addedBuff[buffComp] = buff;
    }

    public override CurseMod Clone()
    {
        return new ScaleEnergyCost { scale = scale };
    }
}

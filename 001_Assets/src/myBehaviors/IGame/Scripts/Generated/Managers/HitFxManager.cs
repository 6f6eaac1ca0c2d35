/*
 * Spawns hit effects for attacks while limiting how many are created in each time window. OnUpdate
 * resets the counter every computeInterval seconds. CreateHitEffect refuses once 50 effects have
 * been created in the current window. Otherwise it picks a prefab by the attack's hitFxType,
 * spawns it near the receiver, turns it and attaches a BelongTo that points at the given
 * transform. Only successful spawns are counted.
 */
using Builtin.Common.Framework;
using UnityEngine;
using Extensions;

public class HitFxManager : SingletonClass<HitFxManager>, ISingleton
{
    public float computeInterval = 1;
    public int maxCreateNum = 50;
    private float _lastTime;
    private int _currentCreateNum;

    public void OnCreate(object createParam)
    {
    }

    public void OnDestroy()
    {
    }

    public void OnUpdate()
    {
        // _lastTime starts at 0, so with computeInterval 1 the first reset happens once Time.time
        // reaches 1; a reset at 3.2 then holds until 4.2.
        if (Time.time - _lastTime >= computeInterval)
        {
            _currentCreateNum = 0;
            _lastTime = Time.time;
        }
    }

    public bool CreateHitEffect(FHitInfo info,Transform transform)
    {
        if (_currentCreateNum >= 50)
            return false;
        switch (info.atkProp.hitFxType)
        {
            case EHitFxType.normal:
                // Normal hits take a random prefab from HitFXList. Every branch places the effect
                // 0.3 units from the receiver's center, against hitDir, and turns it to face
                // -hitDir.
                var fx = GameManager.Instance.Spawn(
                    GameManager.Instance.HitFXList.RandomItem(),
                    info.reciever.GetCenter() - info.hitDir * 0.3f);
                // Critical hits tint the sprite red and other hits white; only this branch changes
                // the color.
                fx.GetComponent<SpriteRenderer>().color = info.bCritical ? Color.red : Color.white;
                fx.LookRight2D(-info.hitDir);
                // The owner link is set only when TryCreateComponent yields a component.
                var belongTo = fx.transform.TryCreateComponent<BelongTo>();
                if(belongTo != null)
                    belongTo.SetBelongToInfo(transform);
                break;
            case EHitFxType.fire:
                var fx2 = GameManager.Instance.Spawn(GameManager.Instance.FireHitFx,info.reciever.GetCenter() - info.hitDir * 0.3f);
                fx2.LookRight2D(-info.hitDir);
                var belongTo2 = fx2.transform.TryCreateComponent<BelongTo>();
                if(belongTo2 != null)
                    belongTo2.SetBelongToInfo(transform);
                break;
            case EHitFxType.ice:
                var fx3 = GameManager.Instance.Spawn(GameManager.Instance.IceHitFx,info.reciever.GetCenter() - info.hitDir * 0.3f);
                fx3.LookRight2D(-info.hitDir);
                var belongTo3 = fx3.transform.TryCreateComponent<BelongTo>();
                if(belongTo3 != null)
                    belongTo3.SetBelongToInfo(transform);
                break;
            case EHitFxType.cannon:
                var fx4 = GameManager.Instance.Spawn(GameManager.Instance.CannonHitFx,info.reciever.GetCenter() - info.hitDir * 0.3f);
                fx4.LookRight2D(-info.hitDir);
                var belongTo4 = fx4.transform.TryCreateComponent<BelongTo>();
                if(belongTo4 != null)
                    belongTo4.SetBelongToInfo(transform);
                break;
            case EHitFxType.bullet:
                var fx5 = GameManager.Instance.Spawn(GameManager.Instance.BulletHitFx,info.reciever.GetCenter() - info.hitDir * 0.3f);
                fx5.LookRight2D(-info.hitDir);
                var belongTo5 = fx5.transform.TryCreateComponent<BelongTo>();
                if(belongTo5 != null)
                    belongTo5.SetBelongToInfo(transform);
                break;
            // Custom hits spawn the prefab carried on the attack properties themselves.
            case EHitFxType.custom:
                var fx6 = GameManager.Instance.Spawn(info.atkProp.hitFx,info.reciever.GetCenter() - info.hitDir * 0.3f);
                fx6.LookRight2D(-info.hitDir);
                var belongTo6 = fx6.transform.TryCreateComponent<BelongTo>();
                if(belongTo6 != null)
                    belongTo6.SetBelongToInfo(transform);
                break;
            // Unknown types spawn nothing and do not count toward the window limit.
            default:
                return false;
        }
        _currentCreateNum++;
        return true;
    }
}

/*
 * Slows and weakens enemy attack props that enter the shield from outside it. A prop qualifies
 * when its MoveForce exceeds 5, its owner's hit layers include the shield owner's layer, and its
 * start point lies beyond half the shield's x scale. That distance is compared squared: an x scale
 * of 4 gives a threshold of 4, which means a distance of 2. With the default mods, a damage of 40
 * becomes 20.
 */
using System.Collections.Generic;
using UnityEngine;

public class WindShield : MonoBehaviour
{
    public float velocityMod = 0.5f;

    public float dmgMod = 0.5f;

    protected Dictionary<AttackProp, float> orgAtkPropMoveForce = new();

    protected AIController owner;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!owner)
            owner = GetComponentInParent<AIController>();
        var atkProp = collision.GetComponent<AttackProp>();
        if (atkProp && atkProp.MoveForce > 5 && atkProp.OwnerAI.HitLayers.Contains(owner.gameObject.layer)
            && Vector3.SqrMagnitude(transform.GetCenter() - atkProp.BeginPos) > transform.localScale.x * transform.localScale.x * 0.25f)
        {
            atkProp.GetComponent<Rigidbody2D>().velocity *= velocityMod;
            var ownerAtkPrm = atkProp.OwnerAtkPrm;
            ownerAtkPrm.Damage *= dmgMod;
            ownerAtkPrm.MDamage *= dmgMod;
            atkProp.OwnerAtkPrm = ownerAtkPrm;
        }
    }
}

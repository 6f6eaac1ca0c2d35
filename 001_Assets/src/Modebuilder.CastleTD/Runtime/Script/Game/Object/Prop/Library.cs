/*
 * Holds only a static event that passes a team id to its listeners.
 */
using UnityEngine;
using UnityEngine.Events;
using Spine.Unity;
using Spine;
using I2.Loc;

public class Library : Interactable
{
    public static UnityAction<ETeamId> OnCheckTeam;
}

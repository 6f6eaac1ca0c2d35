/*
 * Holds only the team this card object belongs to.
 */
using UnityEngine;

public class CardData : MonoBehaviour
{
    public ETeamId team;
}

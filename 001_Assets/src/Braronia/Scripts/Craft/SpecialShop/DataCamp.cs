/*
 * An interactable that adds no behaviour of its own to Interactable.
 */
using UnityEngine;

public class DataCamp : Interactable
{
}

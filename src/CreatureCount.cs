/*
 * Serializable pairing of a creature with a count, editable in the inspector.
 */
using UnityEngine;

[System.Serializable]
public class CreatureCount
{
    public Creature creature;
    public int count;
}

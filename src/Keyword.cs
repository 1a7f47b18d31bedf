/*
 * Keyword asset that flags a required direction or object, and lists directions and adjectives.
 */
using UnityEngine;

[CreateAssetMenu]
public class Keyword : ScriptableObject {
    public bool requiresDirection = false;
    public Keyword[] directions;
    public bool requiresObject = false;
    public Keyword[] adjectives;
}

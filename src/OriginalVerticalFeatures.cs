/*
 * Editor-creatable asset storing vertical feature types, a maze level, map position and
 * coordinate-list assets.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
public class OriginalVerticalFeatures : ScriptableObject
{
    public verticalFeatureTypes[] types;
    public Int32 mazeLevel;
    public IntVector2 mapPosition;
    public VectorListArray[] vlas;
}

/*
 * Builds per-level arrays of vertical features, such as holes and ladders, from the original game
 * data and answers climb and drawing queries about them. createFromOrigGameInfo must run first,
 * since every lookup reads verticalFeatureArrays. That array's index is treated as the maze level
 * by the lookups and as the map index when icons are shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class OrigVerticalFeatureArray
{
  public OriginalVerticalFeatures[] verticalFeatures;
}

[Serializable]
public class VerticalFeatureArray
{
  public VerticalFeature[] verticalFeatures;
}

public class VerticalFeatureManager : MonoBehaviour {

  public GameObject vfPrefab;

  public OrigVerticalFeatureArray[] origVerticalFeatureArrays;
  public VerticalFeatureArray[] verticalFeatureArrays;

  /// <summary>
  /// Each outer entry of origVerticalFeatureArrays becomes one VerticalFeatureArray in the same
  /// order, which is why the array index later doubles as the maze level.
  /// </summary>
  public void createFromOrigGameInfo()
  {
    List<VerticalFeatureArray> verticalFeatureArrayList = new List<VerticalFeatureArray>();

    foreach (OrigVerticalFeatureArray origArray in origVerticalFeatureArrays) {
      List<VerticalFeature> verticalFeatureList = new List<VerticalFeature>();
      foreach (OriginalVerticalFeatures origFeature in origArray.verticalFeatures) {

        // get the object for the appropriate maze level, creating if needed
        //
        string mazeLevelName = "level" + origFeature.mazeLevel;
        // Find searches only direct children, so each level gets one grouping object, created the
        // first time a feature on that level is seen and reused after.
        Transform levelTransform = transform.Find(mazeLevelName);
        if (null == levelTransform) {
          GameObject obj = new GameObject(mazeLevelName);
          levelTransform = obj.transform;
          levelTransform.parent = transform;
        }

        // instatiate prefab using maze level as parent
        //
        GameObject newFeatureObj = Instantiate(vfPrefab, levelTransform);
        VerticalFeature newFeature = newFeatureObj.GetComponent<VerticalFeature>();
        newFeature.populateFromOrigVF(origFeature);
        verticalFeatureList.Add(newFeature);
      }
      VerticalFeatureArray arrayForMapIndex = new VerticalFeatureArray(){verticalFeatures = verticalFeatureList.ToArray()};

      verticalFeatureArrayList.Add(arrayForMapIndex);
    }

    verticalFeatureArrays = verticalFeatureArrayList.ToArray();
  }

  /// <summary>
  /// Both a hole up and a ladder must be listed in the feature's types; a hole up alone is not
  /// climbable.
  /// </summary>
  public bool canClimbUp(int mazeLevel, IntVector2 pos)
  {
    var vf = verticalFeature(mazeLevel, pos);
    if (null == vf) {
      return false;
    }
    // need hole up and ladder
    return Array.IndexOf(vf.types, verticalFeatureTypes.kHoleUp) > -1 && Array.IndexOf(vf.types, verticalFeatureTypes.kLadder) > -1;
  }

  public bool canClimbDown(int mazeLevel, IntVector2 pos)
  {
    var vf = verticalFeature(mazeLevel, pos);
    if (null == vf) {
      return false;
    }
    // need hole down 
    return Array.IndexOf(vf.types, verticalFeatureTypes.kHoleDown) > -1;
  }

  public VectorListArray[] vlasForVerticalFeature(int mazeLevel, IntVector2 pos)
  {
    var vf = verticalFeature(mazeLevel, pos);

    // A null result means no feature sits at this position or the level is out of range.
    if (null == vf) {
      return null;
    }
    return vf.vlas;
  }

  public void showVerticalFeaturesOnMap(int mapIndex, bool show)
  {
    var verticalFeaturesForMapIndex = verticalFeatureArrays[mapIndex];
    foreach (VerticalFeature vf in verticalFeaturesForMapIndex.verticalFeatures) {
      vf.showMapIcon(show);
    }
  }

  /// <summary>
  /// Returns the first feature whose map position matches, or null if none does or the level index
  /// is out of range. With two features at one position, only the first is ever found.
  /// </summary>
  VerticalFeature verticalFeature(int mazeLevel, IntVector2 pos)
  {
    if (mazeLevel < 0 || mazeLevel >= verticalFeatureArrays.Length) {
      return null;
    }

    VerticalFeature vf = null;
    VerticalFeatureArray vfa = verticalFeatureArrays[mazeLevel];

    foreach (VerticalFeature fvf in vfa.verticalFeatures) {
      if (fvf.mapPosition == pos) {
        vf = fvf;
        break;
      }
    }

    return vf;
  }
}

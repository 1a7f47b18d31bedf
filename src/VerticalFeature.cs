/*
 * Map marker for a vertical feature on a maze level. It is placed with the same cell-to-world
 * mapping as Player and filled from an OriginalVerticalFeatures source.
 */
using UnityEngine;

public class VerticalFeature : MonoBehaviour
{
    public verticalFeatureTypes[] types;
    public int mazeLevel;
    public IntVector2 mapPosition;
    public VectorListArray[] vlas;
    public SpriteRenderer spriteRenderer;

    public void updatePosition()
    {
        Vector3 pos = transform.position;

        pos.x = (mapPosition.x - 16) * 8;
        pos.y = (mapPosition.y - 16) * -6;

        transform.position = pos;
    }

    public void showMapIcon(bool show)
    {
        spriteRenderer.enabled = show;
    }

    public void populateFromOrigVF(OriginalVerticalFeatures origVF)
    {
        // Clone makes new arrays but keeps the same elements. The position is built as a new
        // IntVector2, and the transform is updated before the vector lists and name are copied.
        types = (verticalFeatureTypes[])origVF.types.Clone();
        mazeLevel = origVF.mazeLevel;
        mapPosition = new IntVector2(origVF.mapPosition);
        updatePosition();
        vlas = (VectorListArray[])origVF.vlas.Clone();
        name = origVF.name;
    }
}

using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

/**
 * A serializeable class encapsulating a list of coordinates, for
 * purposes of describing portions of the maze map.
 */
[System.Serializable]
public class CoordinateList
{
    /** The list of coordiantes. */
    public List<Vector2> coordiantes;
}

/**
 * A scriptable object asset which encapsulates a series of map coordinates.
 *
 * <p>
 * Each top level index to the asset corresponds to a different object composed
 * of vertices.
 * </p>
 *
 * <p>
 * All the indices to any given set of vertices are then run out, and all the
 * vertices for that index are associated with that object. Subsequent data
 * then describes the vertices composing who else is part of that same object.
 * </p>
 */
[CreateAssetMenu]
public class VectorListArray: ScriptableObject
{
    /** Store the raw data string. */
    [TextArea(10, 10)] public string rawData;

    /**
	 * The list of {0-256} x {0-256} hex coordinates (for raw data).
	 * Populated when the MapData object is loaded.
	 */
    public List<CoordinateList> vectorLists;

    /**
	 * True, if the map the coordinates belong to is on an 256 x 256 grid.
	 * False, if the map is on a smaller grid.
	 *
	 * If this value is false, only two hex coordinates describe which
	 * vesrtices need to be connected together.
	 */
    public bool isHex = true;

    /**
	 * Populate the vector list from the passed in raw data, based on
	 * the isHex property.
	 *
	 * The integer value of each piece of data is read from the raw
	 * string, and then used as part of the vector information.
	 */
    public void createVectorLists()
    {
        /** Store the current index into the raw coordinates. */
        int currentIndex = 0;

        /** Create an array to store the vector lists. */
        vectorLists = new List<CoordinateList>();

        /** Store the number of vector lists. */
        int vectorListCount = nextValue(ref currentIndex);

        /** Go through all the vector lists. */
        for (int i = 0; i < vectorListCount; i++)
        {
            /** Parse the i-th vector list, and store it in the vectorList array. */
            vectorLists.Add(nextCoordinateList(ref currentIndex));
        }
    }

    /** Create the next coordinate list from the raw string. */
    CoordinateList nextCoordinateList(ref int currentIndex)
    {
        /** Create the coordinate list to return. */
        CoordinateList retVal = new CoordinateList();

        /** Initialize the coordinates. */
        retVal.coordiantes = new List<Vector2>();

        /** Determine the coordinate count. */
        int vectorCount = isHex ? nextValue(ref currentIndex) : 2;

        /** Go through the coordinate count number of times. */
        for (int i = 0; i < vectorCount; i++)
        {
            /** Build a new vector, and add it to the coordinates. */
            Vector2 newVector = new Vector2(nextValue(ref currentIndex), nextValue(ref currentIndex));
            // Both values are read from the string in argument order, so x is consumed before y;
            // each coordinate takes four characters in hex mode and two otherwise.
            retVal.coordiantes.Add(newVector);
        }

        /** Return the newly created object. */
        return retVal;
    }

    /** Get the next value from the raw string. */
    int nextValue(ref int currentIndex)
    {
        /** The integer value. */
        int retVal;

        /** If the data is in hex format. */
        if (isHex)
        {
            /** Get the next hex value from the string. */
            retVal = int.Parse(rawData.Substring(currentIndex, 2), NumberStyles.HexNumber);

            /** Move to the next hex value. */
            currentIndex += 2;
        }
        /** If it isn't hex. */
        else
        {
            /** Get the next non-hex value from the string. */
            retVal = int.Parse(rawData.Substring(currentIndex++, 1));
        }

        /** Return the integer value. */
        return retVal;
    }
}

using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class BitmapManager : ScriptableObject
{
    /// <summary>
    /// An unknown character falls back to the last bitmap.
    /// </summary>
    public Bitmap bitmapForCharacter(char c)
    {
        int index = System.Array.IndexOf(characters, c);
        return bitmaps[index == -1 ? characters.Length - 1 : index];
    }

    public Bitmap[] bitmapsForString(string s)
    {
        List<Bitmap> bitmapsInString = new List<Bitmap>();
        // Input is upper-cased, so characters need only upper-case entries.
        s = s.ToUpper();
        foreach (char c in s)
        {
            bitmapsInString.Add(bitmapForCharacter(c));
        }
        return bitmapsInString.ToArray();
    }







    public Bitmap[] bitmaps;
    // This array lists the character that coresponds to the bitmap at the same index in the bitmaps array.
    // If this value is ever null or an empty string, the bitmaps array will cease to correspond to the characters array.
    public char[] characters;
}

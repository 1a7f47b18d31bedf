/*
 * A small deterministic pseudo-random generator built from three seed bytes and a carry flag, so
 * the same seeds always give the same sequence. Each random() call shifts the three bytes together
 * as one 24-bit register eight times, and the helper methods derive directions, distances and maze
 * positions from its output.
 */
using System;
using UnityEngine;

public class PseudoRandomizer
{
  // 8-bit style PRNG working on three seed bytes and a carry flag
	private byte seed1;
	private byte seed2;
	private byte seed3;

  private byte carry;
	

  // How many times has "random" been called since
  // creation or last reset)
  //
	private int iteration;

  public PseudoRandomizer(byte s1, byte s2, byte s3) {
    seed1 = s1;
    seed2 = s2;
    seed3 = s3;
  }

  public PseudoRandomizer(int i) {
    setSeedsFromInt(i);
  }

  /// <summary>
  /// The string is read as hex digits, e.g. "1A2B3C" gives seeds 0x1A, 0x2B and 0x3C.
  /// </summary>
  public PseudoRandomizer(string s) {
    int i = int.Parse(s, 
      System.Globalization.NumberStyles.AllowLeadingWhite | 
      System.Globalization.NumberStyles.AllowTrailingWhite | 
      System.Globalization.NumberStyles.AllowHexSpecifier);
    setSeedsFromInt(i);
  }

  /// <summary>
  /// Only the low 24 bits are used; the top byte of the int is dropped.
  /// </summary>
  private void setSeedsFromInt(int i) {
    seed1 = (byte)((i >> 16) & 0xff);
    seed2 = (byte)((i >> 8) & 0xff);
    seed3 = (byte)(i & 0xff);
  }

	/// <summary>
	/// Each of the eight rounds counts the set bits of seed3 masked by 0xe1, then shifts seed1,
	/// seed2 and seed3 left as one chained register. The parity of that count goes into seed1's low
	/// bit, e.g. seed3 = 0x21 gives two set bits, so a 0 enters. The byte returned is seed1 after
	/// all eight rounds.
	/// </summary>
	public int random() {
    carry = 0;

		for (int i = 0; i < 8; ++i) {
      byte num = 0;

      byte eorByte = (byte)(seed3 & 0xe1);

      for (int j = 0; j < 8; ++j) {
        eorByte = lsl(eorByte);
        if (carry != 0) {
          num++;
        }
      }

      // The low bit of the count becomes the carry that rol feeds into seed1.
      num = lsr(num);

      seed1 = rol(seed1);
      seed2 = rol(seed2);
      seed3 = rol(seed3);
    }

    return seed1;
  }


  public void spin(int numSpins) {
    // "randomize" spin number between 0 and 60 if numSpins == -1
    //
    if (numSpins == -1) {
      // The integer overload of Range excludes its upper bound, so this gives 0 to 59 spins.
      numSpins = UnityEngine.Random.Range(0, 60);
    }

    for (int i = 0; i < numSpins; ++i) {
      random();
    }
  }


  public void randomDirectionAndDistance(ref mazeDirectionIndex direction, ref int distance, int maxDistance = 8) {
    direction = (mazeDirectionIndex)(random() & 3);
    // The value is masked with maxDistance - 1, so the default 8 masks with 7 and gives distances
    // 1 to 8.
    distance = (random() & (maxDistance - 1)) + 1;
    return;
  }

  public IntVector2 randomMazePosition(int mazeWidth = 32, int mazeHeight = 32) {
    return new IntVector2(random() & (mazeWidth - 1), random() & (mazeHeight - 1));
  }

	private byte lsl(byte b) {
    carry = (b & 0x80) == 0x80 ? (byte)1 : (byte)0; 
    return (byte)(b << 1);
  }

  private byte lsr(byte b) {
    carry = (b & 0x01) == 0x01 ? (byte)1 : (byte)0;
    return (byte)(b >> 1);
  }

  /// <summary>
  /// Rotates through carry: the incoming carry fills bit 0, and the old bit 7 becomes the carry,
  /// which the next rol in the chain picks up.
  /// </summary>
  private byte rol(byte b) { 
    var newcarry = (b & 0x80) == 0x80 ? (byte)1 : (byte)0; 
    b <<= 1;
    b += carry;

    carry = newcarry;
    return b;
  }
}

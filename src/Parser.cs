using System.Collections.Generic;
using UnityEngine;

public class Parser : MonoBehaviour {
    public Keyword[] commands;
    public Keyword[] objectTypes;
    public Keyword[] adjectives;

    /// <summary>
    /// Returns an empty array for any unknown command or any missing direction or object the
    /// command requires.
    /// </summary>
    public Keyword[] parseWordsIntoKeywords(string[] words) {
        List<Keyword> keywords = new List<Keyword>();
        Keyword keyword = keywordForWord(words[0], commands);
        if (null != keyword) {
            keywords.Add(keyword);
            Keyword directionKeyword = null;
            Keyword objectKeyword = null;

            // do we have a direction, and keyword do we need one?
            if (words.Length > 1 && keyword.directions.Length > 0) {
                directionKeyword = keywordForWord(words[1], keyword.directions);
                if (null != directionKeyword) {
                    keywords.Add(directionKeyword);

                    // do we have the required object?
                    if (words.Length > 2 && keyword.requiresObject) {
                        objectKeyword = keywordForWord(words[2], objectTypes);
                        if (null == objectKeyword) {
                            Keyword adjectiveKeyword = keywordForWord(words[2], adjectives);
                            // we'll let this go through the for and if checks below and fail if there's not a corresponding obj
                            if (null != adjectiveKeyword && words.Length > 3) {
                                objectKeyword = keywordForWord(words[3], objectTypes);
                                if (null != objectKeyword) {
                                    int index = System.Array.IndexOf(objectKeyword.adjectives, adjectiveKeyword);
                                    if (-1 == index) {
                                        objectKeyword = null;
                                    } else {
                                        keywords.Add(adjectiveKeyword);
                                    }
                                }
                            }
                        }

                        if (null != objectKeyword) {
                            keywords.Add(objectKeyword);
                        }
                    }
                } else {
                    // A second word that is not one of the command's directions rejects the whole
                    // command.
                    keywords.Clear();
                }
            } else if ("INCANT" == keyword.name && words.Length > 1) {
                foreach (Keyword incant in keyword.adjectives) {
                    if (words[1] == incant.name) {
                        keywords.Add(incant);
                        break;
                    }
                }
            } else if ("ZLOAD" == keyword.name || "ZSAVE" == keyword.name) {
                GameController.sharedController.saveGameName = (words.Length > 1) ? words[1] : string.Empty;
            }

            if ((null == directionKeyword && keyword.requiresDirection) ||
                (null == objectKeyword && keyword.requiresObject)) {
                keywords.Clear();
            }
        }
        return keywords.ToArray();
    }

    /// <summary>
    /// Matches by prefix: a word selects a keyword only if exactly one candidate starts with it; a
    /// prefix shared by two keywords returns null.
    /// </summary>
    private Keyword keywordForWord(string word, Keyword[] possibleKeywords) { // possibleKeywords is passed in because it can vary dep't
        List<Keyword> candidateKeywords = new List<Keyword>();
        candidateKeywords.AddRange(possibleKeywords);

        // we go through each element in character order. At each stage, we look at the keywords we have, delete any that don't
        // match the ith character, until we have either one or no keywords left.
        int whichChar = 0;
        do {
            // Takes one more character of the word on each pass, so the word must not be empty.
            string charSoFar = word.Substring(0, ++whichChar);
            foreach (Keyword keyword in candidateKeywords.ToArray()) {
                if (!keyword.name.StartsWith(charSoFar, System.StringComparison.CurrentCulture)) {
                    candidateKeywords.Remove(keyword);
                }
            }
        } while (candidateKeywords.Count > 0 && whichChar < word.Length);

        return (1 != candidateKeywords.Count) ? null : candidateKeywords[0];
    }
}

using UnityEngine;

//Describe an enumerated set of the possible creatures
//that could dwell in any given square
public enum creatureTypeIndex
{
	/// <summary>
	/// Members are in alphabetical order, so their implicit values shift whenever a creature is
	/// added or removed.
	/// </summary>
	kBlob,
    kGaldrog,
    kKnight,
    kKnightWithShield,
	kScorpion,
	kSpider,
	kStoneGiantWithAxe,
	kStoneGiantWithClub,
    kViper,
    kWizard,
    kWizardsImage,
    kWizardWithStars,
    kWrath
}

//Describe an enumerated set of the possible wizard
//fade sequence types
public enum wizardFadeType
{
    /// <summary>
    /// Names the moments at which a wizard fade sequence is played.
    /// </summary>
    kBeforeGame,
    kAfterWizardsImageDefeated,
    kOnPlayerDeath,
    kAfterWinning
}

/*
 * Shared enums for picking audio sub-items, front-end screens and the game's card kinds.
 */
using System;
using UnityEngine; //imports a bunch of math stuff that bothers the compiler

public enum AudioPickSubItemMode
{
	Disabled,
	Random,
	RandomNotSameTwice,
	Sequence,
	SequenceWithRandomStart,
	AllSimultaneously,
	TwoSimultaneously
}

public enum AudioSubItemType
{
	Clip,
	Item
}

public enum FrontEndState
{
	/// <summary>
	/// At -1, Invalid makes Splash start at 0.
	/// </summary>
	Invalid = -1,
	Splash,
	MainMenu,
	ResumeGame,
	Settings,
	Rules,
	Credits,
	SelectNumberOfPlayers,
	CharacterSelection,
}


public enum CardType
{
	MovementPlusOne,
	MovementPlusTwo,
	MovementPlusThree,
	MovementPlusFour,
	MovementSpinAgain,
	MovementBackToBase,
	MovementClosestTreasure,
	
	MonsterAttack,
	PlayerDuel,
	
	SuperCard,
	
	/// <summary>
	/// Max has value 10, one past SuperCard.
	/// </summary>
	Max
};

/*
 * Shared enums for tween enable, disable and play direction, plus interfaces for components that
 * report a registered base type, save/load agents keyed by a file ID, and stream-serializable
 * elements.
 */
using System;

using System.IO;
using UnityEngine;

namespace AnimationOrTween
{
	public enum EnableCondition
	{
		DoNothing,
		EnableThenPlay,
	}
	
	public enum DisableCondition
	{
		DoNotDisable = 0,
		/// <summary>
		/// DisableAfterForward and DisableAfterReverse use the same values, 1 and -1, as
		/// Direction.Forward and Direction.Reverse.
		/// </summary>
		DisableAfterForward = 1,
		DisableAfterReverse = -1,
	}
	
	public enum Direction
	{
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}
}

public interface IRegisteredComponent
{
	Type GetRegisteredComponentBaseClassType();
}

public interface ISaveLoadAgent
{
	int FileID();
	
	void Save();
	void Load();
}

public interface ISerializableElement
{
	void Serialize(StreamWriter streamWriter);
	void Deserialize(StreamReader streamReader);
}

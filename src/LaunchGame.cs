/*
 * Starts the game by asking the state manager for the front end as soon as this object wakes.
 */
using UnityEngine;

public class LaunchGame : MonoBehaviour 
{
	void Awake()
	{
        GameStateManager.Instance.ChangeState(GameStateManager.State.FrontEnd);
	}
}

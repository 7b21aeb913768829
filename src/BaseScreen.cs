

/*
 * Abstract screen behaviour; every subclass must implement the OnEnter and OnExit hooks.
 */
using UnityEngine;


public abstract class BaseScreen : MonoBehaviour
{
	public abstract void OnEnter();
	public abstract void OnExit();
}

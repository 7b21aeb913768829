/*
 * Switches a sea monster between states. Entering Active registers OnRoar with the animation-event
 * helper, so each roar event plays a spatter effect and a roar sound. Inactive and Lose clear that
 * registration, and Win plays the idle clip without changing it. While in Lose, Update sinks the
 * monster 1.2 units per second.
 */
using UnityEngine;

public class Kraken : MonoBehaviour
{
	public Animation myAnimation;
	public AnimEvent myAnimEvent;
	public Transform myTransform;
	private GameObject vfxObject;
	
	public enum State
	{
		Inactive = 0,
		Active,
		Win,
		Lose,
	}
	private State state;
	
	private readonly float kHideSpeed = -1.2f;
	
	void Update()
	{
		if(state == State.Lose)
		{
			myTransform.position += (new Vector3(0.0f, kHideSpeed, 0.0f) * Time.deltaTime);
		}
	}
	
	void OnDestroy()
	{
		if(MonoSingleton<VFXManager>.DoesInstanceExist() == true)
		{
			MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
		}
	}
	
	void OnRoar()
	{
		// The previous spatter is removed before a new one is stored, so only one effect is
		// tracked at a time.
		MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
		vfxObject = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Spatter", myTransform.position, Quaternion.identity);
		AudioController.Play("fx_seamonster_roar_large");
	}
	
	public void ChangeState(State nextState)
	{
		state = nextState;
		
		switch(state)
		{
		case State.Inactive:
			myAnimEvent.Register(null);
			break;
		case State.Active:
			myAnimEvent.Register(OnRoar);
			break;
		case State.Win:
			AudioController.Play("fx_seamonster_win");
			myAnimation.Play("sea_monster_idle");
			break;
		case State.Lose:
			AudioController.Play("fx_seamonster_lose");
			myAnimEvent.Register(null);
			break;
		}
	}
}

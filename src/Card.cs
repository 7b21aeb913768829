/*
 * Drives a card's animation through a small state machine. Awake records the Animation component's
 * clip names in their listed order and hides the card. ChangeState shows the card and cross-fades
 * to the clip whose index equals the state's enum value, using that state's fade time. Update only
 * advances Enter to Idle once the enter clip stops, and IsDone reports when no clip is playing.
 */
using UnityEngine;
using System.Collections.Generic;

public class Card : MonoBehaviour
{
	public enum State
	{
		Inactive = -1,
		Enter,
		Idle,
		Exit,
		Choose,
		ChooseIdle,
		ChooseExit,
	}
	
	public CardType Type { get; set; }
	
	public Animation myAnimation;
	public Collider myCollider;
	public MeshRenderer myRenderer;
	public Transform myTransform;
	
	/// <summary>
	/// Clip order must match Enter through ChooseExit, because states index this list directly.
	/// </summary>
	private List<string> animations;
	private readonly float[] kFadeTimes = new float[] {
		0.0f,	// ENTER
		0.0f,	// IDLE
		0.2f,	// EXIT
		0.2f,	// CHOOSE
		0.0f,	// CHOOSE IDLE
		0.2f,	// CHOOSE EXIT
	};
	private State state;
	
	void Awake()
	{
		myAnimation = GetComponentInChildren<Animation>();
		myCollider = GetComponentInChildren<Collider>();
		myRenderer = GetComponentInChildren<MeshRenderer>();
		myTransform = transform;
	
		animations = new List<string>();
		foreach(AnimationState itr in myAnimation)
		{
			animations.Add(itr.name);
		}
		
		state = State.Inactive;
		Helper.SetVisible(gameObject, false);
	}
	
	void Update()
	{
		switch(state)
		{
		case State.Enter:
			if(myAnimation.isPlaying == false)
			{
				state = State.Idle;
				myAnimation.CrossFade(animations[(int)state]);
			}
			break;
		case State.Idle:
			break;
		case State.Exit:
			break;
		case State.Choose:
			break;
		case State.ChooseIdle:
			break;
		case State.ChooseExit:
			break;
		}
	}
	
	public void ChangeState(State state)
	{
		this.state = state;
	
		Helper.SetVisible(gameObject, true);
		myAnimation.CrossFade(animations[(int)state], kFadeTimes[(int)state]);
	}
	
	public bool IsActive()
	{
		return (state != State.Inactive);
	}
	
	public bool IsDone()
	{
		return (myAnimation.isPlaying == false);
	}
}

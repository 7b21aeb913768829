/*
 * Animates a tutorial hand over one second, either tapping toward a point or sliding from one
 * screen point to another, then hides it and calls an optional completion callback. ShowTap and
 * ShowSwipe store the positions, reset the timer, place the hand at once and activate it. Update
 * advances the timer while the hand is visible and repositions it by mode. Screen positions are
 * converted with Helper.ScreenSpaceToNGUISpace.
 */
using System;
using UnityEngine;
public class TutorialHand : MonoSingleton<TutorialHand>
{
	private enum HandMode
	{
		Tap,
		Swipe
	}
	public GameObject handTransform;
	
	private Vector3 startPosition;
	
	private Vector3 endPosition;
	
	private bool leftHand;
	
	private float timer;
	
	private bool visible;
	
	private Action onComplete;
	
	private TutorialHand.HandMode mode;
	private void Awake()
	{
		MonoSingleton<TutorialHand>.DoesInstanceExist();
		NGUITools.SetActive(base.gameObject, false);
	}
	private void Start()
	{
	}
	private void Update()
	{
		if (this.visible)
		{
			// The timer is clamped at 1, and the completion branch runs on the frame after it
			// reaches 1.
			if (this.timer < 1f)
			{
				this.timer += Time.deltaTime;
				if (this.timer >= 1f)
				{
					this.timer = 1f;
				}
			}
			else
			{
				// Hide first, which clears the callback so it runs only once; the callback may then
				// show the next tap or swipe.
				Action done = this.onComplete;
				this.Hide();
				if (done != null)
				{
					done();
				}
			}
			// Still runs on the frame the hand is hidden, placing it at the final position (or at
			// the start of a step the callback showed).
			switch (this.mode)
			{
			case TutorialHand.HandMode.Tap:
				this.UpdateTap();
				break;
			case TutorialHand.HandMode.Swipe:
				this.UpdateSwipe();
				break;
			}
		}
	}
	private void UpdateSwipe()
	{
		// The lerp factor is the 0..1 timer, so the hand reaches endPosition after one second.
		Vector3 screenPosition = Vector3.Lerp(this.startPosition, this.endPosition, this.timer);
		this.handTransform.transform.localPosition = Helper.ScreenSpaceToNGUISpace(screenPosition);
	}
	private void UpdateTap()
	{
		Vector3 nguiPosition = Helper.ScreenSpaceToNGUISpace(this.startPosition);
		// The offset shrinks from 30 at the start to 0 at the end, about 21 at timer 0.5. x moves
		// toward the point from the hand's own side, and y rises by the same amount, so the hand
		// closes in on the tap point.
		int offset = (int)(Mathf.Cos(this.timer * Mathf.PI * 0.5f) * 30f);
		int x = (!this.leftHand) ? ((int)nguiPosition.x + offset) : ((int)nguiPosition.x - offset);
		int y = (!this.leftHand) ? ((int)nguiPosition.y - offset) : ((int)nguiPosition.y - offset);
		this.handTransform.transform.localPosition = new Vector3(x, y, 0f);
	}
	private void updateHand()
	{
		// A right hand is drawn by mirroring the art on x; ShowSwipe always uses the left hand.
		this.handTransform.transform.localScale = ((!this.leftHand) ? new Vector3(-1f, 1f, 1f) : new Vector3(1f, 1f, 1f));
	}
	public void ShowSwipe(Vector3 startPosition, Vector3 endPosition, Action onComplete)
	{
		this.startPosition = startPosition;
		this.endPosition = endPosition;
		this.onComplete = onComplete;
		this.leftHand = true;
		this.timer = 0f;
		this.visible = true;
		this.mode = TutorialHand.HandMode.Swipe;
		this.updateHand();
		this.UpdateSwipe();
		NGUITools.SetActive(base.gameObject, true);
	}
	public void ShowTap(Vector3 tapPosition, Action onComplete, bool leftHand)
	{
		this.startPosition = tapPosition;
		this.onComplete = onComplete;
		this.leftHand = leftHand;
		this.timer = 0f;
		this.visible = true;
		this.mode = TutorialHand.HandMode.Tap;
		this.updateHand();
		this.UpdateTap();
		NGUITools.SetActive(base.gameObject, true);
	}
	public void Hide()
	{
		this.onComplete = null;
		this.visible = false;
		NGUITools.SetActive(base.gameObject, false);
	}
}

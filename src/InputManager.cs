using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// This class handles the input for the game.
/// </summary>
public sealed class InputManager : MonoSingleton<InputManager> {
	public static readonly int kInvalidID = -1;
	public static readonly int kMouseID;
	
	/* 
	 * All the touches we have registered to the screen.
	 */
	private Dictionary<int, GestureTracker> gestures;
	
	/* 
	 * Indicates whether input should be processed or not.
	 */
	private bool enable = true;

	/// <summary>
	/// Initializes global variables
	/// </summary>
	private void Awake() {
		gestures = new Dictionary<int, GestureTracker>();
	}

	/// <summary>
	/// Handles registration of touches and removal of inactive touches.
	/// </summary>
	private void Update() {
        // Get new and removed gestures
		foreach(Touch touch in Input.touches) {
			// NEW (Start)
			if(touch.phase == TouchPhase.Began) {
				GestureTracker gesture = new GestureTracker(touch.position);
				// Add throws ArgumentException if the finger id is still tracked, so each Began
				// needs its Ended or Canceled first.
				gestures.Add(touch.fingerId, gesture);
			}
		    // REMOVE (End)
			else if(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
				gestures.Remove(touch.fingerId);
			}
			// UPDATE (Move)
			else if(touch.phase == TouchPhase.Moved) {
				GestureTracker gesture;
				if(gestures.TryGetValue(touch.fingerId, out gesture)) {
					gesture.Update(touch.position, touch.deltaTime);
				}
			}
		}
	}

	/// <summary>
	/// Enables the input. E.g. this should be called when we have popups that
	/// are supposed to allow input.
	/// </summary>
	public void Enable() {
		enable = true;
	}

	/// <summary>
	/// Disables the input. E.g. this should be called when we have popups that
	/// should not allow input. 
	/// </summary>
	public void Disable() {
		enable = false;
	}

    // Input events.
	public bool TouchBegan() {
		bool result = false;
			
		 // Only a single touch counts; with two or more fingers this is false.
		 if(Input.touchCount == 1) {
			if(Input.GetTouch(0).phase == TouchPhase.Began) {
				result = true;
			}	
		}
	
		return enable && result;
	}

	public bool TouchReleased() {
		bool result = false;
		
		 if(Input.touchCount == 1) {
			if(Input.GetTouch(0).phase == TouchPhase.Ended || 
                Input.GetTouch(0).phase == TouchPhase.Canceled) {
				result = true;
			}	
		}
		return enable && result;
	}

	// Position accessors.
	public Vector3 TouchPosition() {
		Vector3 result = Vector3.zero;
		 
		 // Vector3.zero is also returned when input is disabled or there is not exactly one touch,
		 // which cannot be told apart from a touch at the bottom-left corner.
		 if(enable && Input.touchCount == 1) {
			result = Input.GetTouch(0).position;
		}
		
		return result;
	}

	public List<Vector3> TapPositions() {
		List<Vector3> positions = new List<Vector3>();

		if(enable) {
			for (int i = 0; i < Input.touchCount; ++i) {
				if(Input.GetTouch(i).phase == TouchPhase.Began) {
					positions.Add(Input.GetTouch(i).position);
				}
			}
		}

		return positions;
	}
	
	public List<int> GetTouchIDs(Rect rect) {
		List<int> ids = new List<int>();
		
		if(enable) {
			foreach(KeyValuePair<int, GestureTracker> entry in gestures) {
				// Touch y starts at the bottom of the screen and the Rect at the top. For example,
				// on a 1080-pixel-high screen y 100 becomes 980.
				Vector2 firstSample = new Vector2(entry.Value.FirstSample.x, Screen.height - entry.Value.FirstSample.y);
				if(rect.Contains(firstSample)) {
					ids.Add(entry.Key);
				}
			}
		}
	
		return ids;
	}
	
    // Gets a gesture of specified id.
	public GestureTracker GetGesture(int touchID) {
		// Throws KeyNotFoundException for an id that is not tracked.
		return gestures[touchID];
	}

	public void ClearGesture(int touchID) {
		gestures.Remove(touchID);
	}
	
    // Checks if there is a swipe for the touchID.
	public bool GetSwipe(int touchID, out Vector3 swipe) {
		GestureTracker gesture;
		if(enable && touchID != InputManager.kInvalidID && gestures.TryGetValue(touchID, out gesture)) {
			Vector3 direction = gesture.LastSample - gesture.FirstSample;
			
			// If there is a swipe, set our direction out parameter so we can
			// see if we've swiped in a particular direction.
			float magnitude = direction.magnitude;
			// The threshold is 10% of screen height, for example 108 pixels on a 1080-pixel
			// screen. FirstSample is the oldest of the last 20 samples, so long drags are measured
			// over their recent part only.
			float distance = Screen.height * 0.1f; // Arbitrary value.
			if(magnitude > distance) { // Arbitrary value, 10% of the screen.
				swipe = direction;
				return true;
			}
		}
		
		swipe = Vector3.zero;
		return false;
	}

    // Checks a direction of swipe for the touchID with the specified direction.
	public bool HasSwiped(int touchID, Vector3 direction) {
		bool swiped = false;
		GestureTracker gesture;
		if(enable && touchID != InputManager.kInvalidID && gestures.TryGetValue(touchID, out gesture)) {
			Vector3 swipe = gesture.LastSample - gesture.FirstSample;
			float dotProduct = Vector3.Dot(swipe, direction);
			// This is a cosine, so direction must be unit length; 0.95 allows about 18 degrees
			// off. dotProduct is the length along direction only when direction is unit length.
			float angle = Vector3.Dot(swipe.normalized, direction);
			float distance = Screen.height * 0.1f; // Arbitrary value.
			swiped = dotProduct > distance && angle > 0.95;
		}
		
		return swiped;
	}
}

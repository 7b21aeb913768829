using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Card carousel for picking one character per human player; empty seats are then filled with
/// random unpicked characters before gameplay starts.
/// </summary>
public class CharacterSelect : BaseScreen {
	//======================================== CUSTOM TYPES
	private enum State {
		Idle,
		Scroll,
		Spin,
		Confirmation,
		Exiting
	}

	//======================================== CONSTANTS
	private readonly string[] kSelectPlayerText = {"$playerLabel_1", "$playerLabel_2", "$playerLabel_3", "$playerLabel_4"};
	private readonly string[] kConfirmationText = {	"$doYouWantPlayerLabel_1", "$doYouWantPlayerLabel_2",
													"$doYouWantPlayerLabel_3", "$doYouWantPlayerLabel_4",
													"$doYouWantPlayerLabel_5"};
	private readonly string[] kVOSelectPlayer = {"vo_bb_playerselect_1", "vo_bb_playerselect_2", "vo_bb_playerselect_3", "vo_bb_playerselect_4"};
	private readonly string[] kVOSelected = {"vo_alex_yes", "vo_emma_yes", "vo_finn_yes", "vo_rusty_yes", "vo_skully_yes"};
	private readonly string[] kVOCheer = {"vo_alex_happy", "vo_emma_happy", "vo_finn_happy", "vo_rusty_happy", "vo_skully_happy"};
	private readonly string[] kVODisappointed = {"vo_alex_sad", "vo_emma_sad", "vo_finn_sad", "vo_rusty_sad", "vo_skully_sad"};
	private readonly string kAnimClipName = "player_select_card_spin_ease";
	private readonly Vector3 kCardPosition = new Vector3(0, -0.2f, 0.1f);
	private readonly Color kUnselectedColor = new Color(0.47f, 0.47f, 0.47f);
	private readonly Color kSelectedColor = new Color(0.3f, 0.3f, 0.4f);
	private readonly float kAnimationOffset = 0.2f;

	//======================================== EXPOSED FIELDS
	public GameObject					backButton;
	public Camera						feCamera;
	public List<GameObject> 			selectablePlayers	= new List<GameObject>();
	public Collider						centerCollider;
	public UILabel						playerLabel;
	public UILabel						pickYourPirateLabel;

	//======================================== FIELDS
	private AudioObject					vo;
	private AudioObject 				voStartGame;
	private int							playerSelected		= -1;
	private List<int>					selectedCharacters	= new List<int>();
	private List<Animation>				cardAnimations		= new List<Animation>();
	private List<Collider>				cardColliders		= new List<Collider>();
	private List<MeshRenderer>			cardRenderers		= new List<MeshRenderer>();
	private Vector3						firstTouchPosition;
	private Vector3						previousTouchPosition;
	private State						Mode				= State.Idle;
	private float						scrollPosition;
	private float						scrollTarget;
	private float						spinSpeed;

	//======================================== MONOBEHAVIOUR
	private void Start() {
		pickYourPirateLabel.text = StringTableManager.Instance.GetText("$pickyourPirate");
		UIEventListener.Get(backButton).onPress += OnBackScreen;

		// Instantiate the cards
		for (int i = 0; i < selectablePlayers.Count; ++i) {
			// Create the card
			GameObject card = (GameObject) Instantiate(selectablePlayers[i], kCardPosition, Quaternion.identity);
			card.transform.parent = transform;

			// Assign animations
			Animation anim = card.GetComponentInChildren<Animation>();
			// Loop wraps normalizedTime past either end of the clip, so the cards go round the ring.
			anim.wrapMode = WrapMode.Loop;
			cardAnimations.Add(anim);

			// Get Colliders
			Collider col = card.GetComponentInChildren<Collider>();
			cardColliders.Add(col);

			// Get renderers
			MeshRenderer cardRenderer = card.GetComponentInChildren<MeshRenderer>();
			// Unselected cards are greyed; OnConfirm tints taken cards with kSelectedColor and
			// OnExit resets them all.
			cardRenderer.materials[0].color = kUnselectedColor;
			cardRenderers.Add(cardRenderer);
		}
	}

	private void Update() {
		// Call appropiate function
		switch(Mode) {
			case State.Idle: 			UpdateIdle();			break;
			case State.Scroll: 			UpdateScroll();			break;
			case State.Spin: 			UpdateSpin();			break;
			case State.Confirmation: 	UpdateConfirmation();	break;
			case State.Exiting:			UpdateExiting();		break;
		}

		// update animations
		for (int i = 0; i < cardAnimations.Count; ++i) {
			// Each card sits kAnimationOffset further along the same spin clip, so one
			// scrollPosition drives the whole ring; speed 0 freezes the clip at that frame.
			cardAnimations[i][kAnimClipName].normalizedTime = scrollPosition + (i * kAnimationOffset);
			cardAnimations[i][kAnimClipName].speed = 0;
			cardAnimations[i].Play(kAnimClipName);
		}
	}

	//======================================== FUNCTIONS
	/// <summary> Update logic while in scene </summary>
	private void UpdateIdle() {
		// Check if the touch started inside a card's collider
		if (InputManager.Instance.TouchBegan()) {
			Vector3 touchPos = InputManager.Instance.TouchPosition();
			Ray ray = HUDCamera.Instance.myCamera.ScreenPointToRay(touchPos);
			RaycastHit hit = new RaycastHit();
			foreach (Collider col in cardColliders) {
				if (col.Raycast(ray, out hit, 10.0f)) {
					firstTouchPosition = touchPos;
					previousTouchPosition = touchPos;
					Mode = State.Scroll;
					break;
				}
			}
		}

		// Scroll to current
		scrollPosition = Mathf.Lerp(scrollPosition, scrollTarget, Time.deltaTime * 10.0f);
	}

	/// <summary> Sets the front end in scrolling mode </summary>
	private void UpdateScroll() {
		// Check if touch ended
		if (InputManager.Instance.TouchReleased()) {
			// Default behavior
			Vector3 touchPos = InputManager.Instance.TouchPosition();
			float totalDelta = Vector3.Magnitude(touchPos - firstTouchPosition);
			float frameDelta = Vector3.Magnitude(touchPos - previousTouchPosition);

			// Check if player selected a character
			Ray ray = HUDCamera.Instance.myCamera.ScreenPointToRay(touchPos);
			RaycastHit hit = new RaycastHit();
			// A tap counts as a pick only if the finger moved under 5% of screen height, landed on
			// the centre card and the carousel has nearly stopped.
			if (totalDelta < Screen.height * 0.05f 
				&& centerCollider.Raycast(ray, out hit, 10.0f)
				&& Mathf.Abs(spinSpeed) <= 0.1f) {
				playerSelected = GetSelectedCard();

				// A character already taken only plays a click; no dialog opens.
				if (selectedCharacters.Contains(playerSelected)) {
					AudioController.Play("fx_player_chosen");
					Mode = State.Idle;
				}
				else {
					// Play VO
					AudioController.Play(kVOSelected[playerSelected]);

					// Display dialog
					MonoSingletonAuto<DialogManager>.Instance.Confirmation(kConfirmationText[playerSelected], "$OK", OnConfirm, OnCancel);
					Mode = State.Confirmation;
				}
			}
			else if (frameDelta > Screen.height * 0.05f) {		// The swipe had momentum
				spinSpeed = (touchPos.x - previousTouchPosition.x) > 0.0f ? 6.5f : -6.5f;
				Mode = State.Spin;
			}
			else {			// Go back to idle
				spinSpeed = 0.0f;
				SetLerpToNearestCard();
				Mode = State.Idle;
			}
		}
		else {
			// Get the frame's touch
			Vector3 touchPos = InputManager.Instance.TouchPosition();

			// Add the delta touch 
			scrollPosition += (touchPos.x - previousTouchPosition.x) / Screen.width;
			previousTouchPosition = touchPos;
		}
	}

	/// <summary> Spins the card then slows down to reveal a player </summary>
	private void UpdateSpin() {
		// Check if user interrupted so we can scroll
		if (InputManager.Instance.TouchBegan()) {
			Vector3 touchPos = InputManager.Instance.TouchPosition();
			Ray ray = HUDCamera.Instance.myCamera.ScreenPointToRay(touchPos);
			RaycastHit hit = new RaycastHit();
			foreach (Collider col in cardColliders) {
				if (col.Raycast(ray, out hit, 10.0f)) {
					firstTouchPosition = touchPos;
					previousTouchPosition = touchPos;
					Mode = State.Scroll;
					break;
				}
			}
		}
		else {
			// Speed decays per frame, not per second, so the slow-down depends on frame rate.
			spinSpeed *= 0.9f;
			scrollPosition += spinSpeed * Time.deltaTime;
			// Below 0.1 the spin stops and eases to the nearest card through UpdateIdle.
			if (Mathf.Abs(spinSpeed) < 0.1f) {
				spinSpeed = 0.0f;

				// Lerp to the nearest card
				SetLerpToNearestCard();

				Mode = State.Idle; 
			}
		}
	}

	/// <summary> Awaits confirmation to restart </summary>
	private void UpdateConfirmation() {
	}

	/// <summary> Go to gameplay </summary>
	private void UpdateExiting() {
		// Stop music
		if (voStartGame == null) {
			// The start-game line waits until the fill-with-AI prompt ends; the menu theme fades
			// over 4.2 seconds meanwhile.
			if (!AudioController.IsPlaying("vo_bb_fillwithai")) {
				voStartGame = AudioController.Play("vo_bb_startgame");
				AudioController.Stop("muz_menu_theme", 4.2f);
			}
		}
		else if (!voStartGame.IsPlaying() && !AudioController.IsPlaying("muz_menu_theme"))
			MonoSingleton<FrontEndManager>.Instance.StartGame();
	}

	/// <summary> Gets the card currently in focus </summary>
	/// <returns> Card currently in view </returns>
	private int GetSelectedCard() {
		// Return the number of the floored number scrollPosition is in
		int focus = Mathf.FloorToInt((scrollPosition) / (kAnimationOffset * 0.5f));
		int result = 0;

		// In C# the remainder of a negative odd number is -1, so only even focus values take this
		// branch.
		if (focus % 2 == 0) {
			result = -focus / 2;
		}
		else {
			result = -(focus + 1) / 2;
		}

		int size = selectablePlayers.Count;
		// Wraps the index into 0..size-1; with 5 cards, -1 becomes 4 and 6 becomes 1.
		while (result >= size) {
			result -= size;
		}
		while (result < 0) {
			result += size;
		}

		return result;
	}

	/// <summary>
	/// Snaps to the nearest multiple of kAnimationOffset at or above the current step: 0.25 gives
	/// focus 2 and target 0.2, 0.35 gives focus 3 and target 0.4.
	/// </summary>
	private void SetLerpToNearestCard() {
		float step = kAnimationOffset * 0.5f;
		int focus = Mathf.FloorToInt(scrollPosition / step);
		if (focus % 2 == 0) {
			scrollTarget = (focus) * step;
		}
		else {
			scrollTarget = (focus + 1) * step;
		}
	}

	/// <summary> Lerps to the next player index that is not taken </summary>
	private void SetLerpToNextAvailablePlayer() {
		int result = playerSelected;
		int orientation = 1;

		int size = selectablePlayers.Count;
		// Searches outward from the chosen card, alternating direction with growing strides; if
		// every probe is taken, result is the last probed index.
		for (int i = 1; i < size; ++i) {
			result = (result + (i * orientation)) % size;
			if (result < 0) result += size;

			if (!selectedCharacters.Contains(result)) {
				break;
			}
			orientation *= -1;
		}

		// Scroll position grows as the card index falls (GetSelectedCard negates focus), so the
		// target subtracts result times the offset.
		scrollTarget = 1.0f + Mathf.FloorToInt(scrollPosition) - (result * kAnimationOffset);
	}

	/// <summary> Actions on back screen</summary>
	private void OnBackScreen(GameObject go, bool state) {
		if (!state) {
			AudioController.Play("FE_fx_button_general");
			MonoSingleton<FrontEndManager>.Instance.PreviousScreen();
		}
	}

	/// <summary> Manage confirming selected character </summary>
	private void OnConfirm() {
		selectedCharacters.Add(playerSelected);
		AudioController.Play(kVOCheer[playerSelected]);
		cardRenderers[playerSelected].materials[0].color = kSelectedColor;

		// Falls back to kMaxPlayers when no player count was stored, so every seat is then human.
		int numPlayers = Singleton<GameContext>.Instance.Get ("numPlayers", GamePlayManager.kMaxPlayers);
		if (selectedCharacters.Count < numPlayers) {
			if (vo != null && vo.IsPlaying())
				vo.Stop();

			playerLabel.text = StringTableManager.Instance.GetText(kSelectPlayerText[selectedCharacters.Count]);
			vo = AudioController.Play(kVOSelectPlayer[selectedCharacters.Count]);
			SetLerpToNextAvailablePlayer();
			Mode = State.Idle;
		}
		else {
			// Spawn AI players
			if (numPlayers < GamePlayManager.kMaxPlayers) {
				// Stop prompt
				if (vo != null && vo.IsPlaying())
					vo.Stop();
				vo = AudioController.Play("vo_bb_fillwithai");

				for (int i = numPlayers; i < GamePlayManager.kMaxPlayers; ++i) {
					// Select random players between one and used chracter count
					int key = selectedCharacters[0];
					while (selectedCharacters.Contains(key)) {
						key = Random.Range(0, selectablePlayers.Count);
					}
					selectedCharacters.Add(key);
				}
			}

			// Assign values
			for (int i = 0; i < GamePlayManager.kMaxPlayers; ++i) {
				Singleton<GameContext>.Instance.Set("avatarID" + i, selectedCharacters[i]);
			}

			Mode = State.Exiting;
		}
	}

	/// <summary> Manage confirming selected character </summary>
	private void OnCancel() {
		AudioController.Play(kVODisappointed[playerSelected]);
		Mode = State.Idle;
	}

	//======================================== INHERITED
	public override void OnEnter () {
		playerLabel.text = StringTableManager.Instance.GetText(kSelectPlayerText[0]);
		vo = AudioController.Play(kVOSelectPlayer[0]);
		// Each visit opens with a spin from a random point, easing down to land near card 0.
		scrollPosition = Random.Range(0.0f, 5.0f);
		scrollTarget = 0;
		spinSpeed = 6.5f;
		Mode = State.Spin;
	}

	public override void OnExit () {
		selectedCharacters.Clear();
		for (int i = 0; i < cardRenderers.Count; ++i) {
			cardRenderers[i].materials[0].color = kUnselectedColor;
		}
		if (vo != null)
			vo.Stop();
	}
}

/*
 * Bridges a player's two animators, one for the pirate and one for the ship, with at most one
 * enabled at a time. Each frame, Update reads the current state of the enabled animator and reacts
 * to it. In Idle, a touch that hits the token before the planet sets a poke flag. In Run, a
 * footstep sounds on each peak of the Step parameter. The one-shot flags Wave, PokePositive,
 * PokeNegative and Treasure are cleared once their state has started. Player registers the two
 * animators and switches between them.
 */
using UnityEngine;

public class PlayerAnimator : MonoBehaviour
{
	Collider myCollider;
	Player myPlayer;
	Animator myCharacterAnimator;
	Animator myShipAnimator;
	bool sfxStep;

	readonly float kStepThreshold = 0.8f;

	void Awake()
	{
		// This reads the SphereCollider that Player adds before adding this component.
		myCollider = collider;
		myPlayer = gameObject.GetComponent<Player>();
	}

	void Update()
	{
		int hash = GetCurrentAnimation();

		if(hash == Animator.StringToHash("Base Layer.Idle"))
		{
			// Picking				
			if(myPlayer.AllowPoke || MonoSingleton<CameraController>.Instance.FreeCamera)
			{
				if(MonoSingleton<InputManager>.Instance.TouchBegan())
				{
					Vector3 touchPos = MonoSingleton<InputManager>.Instance.TouchPosition();

					Ray ray = MonoSingleton<CameraController>.Instance.myCamera.ScreenPointToRay(touchPos);

					RaycastHit characterHit = new RaycastHit();
					bool characterHasHit = myCollider.Raycast(ray, out characterHit, 10.0f);

					RaycastHit planetHit = new RaycastHit();
					bool planetHasHit = MonoSingleton<Planet>.Instance.myCollider.Raycast(ray, out planetHit, 10.0f);

					if(characterHasHit)
					{
						// The poke counts only when the token is hit and the planet is either
						// missed or hit farther away, so the planet can block a touch on the far
						// side.
						if(!planetHasHit || planetHit.distance > characterHit.distance)
						{
							// Only the human player whose turn it is gets the positive reaction;
							// AI players and other players get the negative one.
							if(myPlayer.IsAI == false && myPlayer == MonoSingleton<GamePlayManager>.Instance.GetCurrentPlayer())
							{
								SetBool("PokePositive", true);
							}
							else
							{
								SetBool("PokeNegative", true);
							}
						}
					}
				}
			}
		}
		else if(hash == Animator.StringToHash("Base Layer.Run"))
		{
			// sfxStep stays set while Step stays high and clears once it drops, so each peak plays
			// one footstep.
			if(GetFloat("Step") >= kStepThreshold)
			{
				if(sfxStep == false)
				{
					AudioController.Play("fx_footstep_land");
					sfxStep = true;
				}
			}
			else
			{
				sfxStep = false;
			}
		}
		else if(hash == Animator.StringToHash("Base Layer.Wave"))
		{
			if(GetBool("Wave"))
			{
				SetBool("Wave", false);
			}
		}
		else if(hash == Animator.StringToHash("Base Layer.PokePositive"))
		{
			if(GetBool("PokePositive"))
			{
				SetBool("PokePositive", false);
				// The voice line comes from the character entry picked by the player's AvatarID.
				AudioController.Play(MonoSingleton<GameSettings>.Instance.Characters[myPlayer.AvatarID].voGiggle);
			}
		}
		else if(hash == Animator.StringToHash("Base Layer.PokeNegative"))
		{
			if(GetBool("PokeNegative"))
			{
				SetBool("PokeNegative", false);
				AudioController.Play(MonoSingleton<GameSettings>.Instance.Characters[myPlayer.AvatarID].voAngry);
			}
		}
		else if(hash == Animator.StringToHash("Base Layer.Treasure Reaction"))
		{
			if(GetBool("Treasure"))
			{
				SetBool("Treasure", false);
			}
		}
	}

	/// <summary>
	/// The character animator takes priority. The method returns 0 when neither animator is
	/// registered and enabled.
	/// </summary>
	int GetCurrentAnimation()
	{
		int hash = 0;

		if(myCharacterAnimator != null && myCharacterAnimator.enabled)
		{
			hash = myCharacterAnimator.GetCurrentAnimatorStateInfo(0).nameHash;
		}
		else if(myShipAnimator != null && myShipAnimator.enabled)
		{
			hash = myShipAnimator.GetCurrentAnimatorStateInfo(0).nameHash;
		}

		return hash;
	}

	/// <summary>
	/// Writes to every registered animator, whether it is enabled or not.
	/// </summary>
	public void SetBool(string name, bool value)
	{
		if(myCharacterAnimator != null)
		{
			myCharacterAnimator.SetBool(name, value);
		}

		if(myShipAnimator != null)
		{
			myShipAnimator.SetBool(name, value);
		}
	}

	public bool GetBool(string name)
	{
		bool value = false;

		if(myCharacterAnimator != null && myCharacterAnimator.enabled)
		{
			value = myCharacterAnimator.GetBool(name);
		}

		// The ship animator is read last, so its value would win if both were enabled.
		if(myShipAnimator != null && myShipAnimator.enabled)
		{
			value = myShipAnimator.GetBool(name);
		}

		return value;
	}

	/// <summary>
	/// Only the character animator is read, so this returns 0 while the ship is shown.
	/// </summary>
	public float GetFloat(string name)
	{
		float val = 0.0f;

		if(myCharacterAnimator != null && myCharacterAnimator.enabled)
		{
			val = myCharacterAnimator.GetFloat(name);
		}

		return val;
	}

	public void RegisterCharacter(GameObject character)
	{
		myCharacterAnimator = character.GetComponentInChildren<Animator>();
	}

	public void RegisterShip(GameObject ship)
	{
		myShipAnimator = ship.GetComponentInChildren<Animator>();
	}

	public void EnableCharacter()
	{
		if(myCharacterAnimator != null)
		{
			myCharacterAnimator.enabled = true;
		}

		if(myShipAnimator != null)
		{
			myShipAnimator.enabled = false;
		}
	}

	public void EnableShip()
	{
		if(myCharacterAnimator != null)
		{
			myCharacterAnimator.enabled = false;
		}

		if(myShipAnimator != null)
		{
			myShipAnimator.enabled = true;
		}
	}

	/// <summary>
	/// Waving starts only from Idle, and Update clears the flag once the Wave state begins.
	/// </summary>
	public void Wave()
	{
		if(GetCurrentAnimation() == Animator.StringToHash("Base Layer.Idle"))
		{
			SetBool("Wave", true);
		}
	}
}

/*
 * Drives the movement-choice step of a turn. A human player builds a path of cells by tapping,
 * while an AI player has its whole path computed in one call. The chosen cells go into the shared
 * GamePlayManager.Path list, which is cleared on activation and edited in place. The planet
 * highlights are redrawn from that list after each change. OnUpdate runs a small state machine:
 * SelectPath handles taps and timed voice prompts, Confirmation idles until the dialog calls
 * OnConfirm or OnCancel, Wait keeps the end-of-move effect on screen for a second, and Done ends
 * the action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SelectPathAction : TurnAction
{
	/// <summary>
	/// Categories of voice hint, tried in the order Duel, Treasure, Card, Portal while the player
	/// is idle; each is played only if the matching AnalyseMoveAction flag is set.
	/// </summary>
	enum Prompt
	{
		Duel,
		Treasure,
		Card,
		Portal
	};

	/// <summary>
	/// Seconds between voice prompts, also the pause restored after any tap.
	/// </summary>
	static readonly float kVoPromptDelay = 8.0f;
	/// <summary>
	/// Seconds of turnTime without a tap after which a prompt is also shown through MaxHelp.
	/// </summary>
	static readonly float kDelayB4Max = 20.0f;

	/// <summary>
	/// Indexed by how many moves remain, so index 0 is used on the last step of a short roll; see
	/// the sound choice in UpdateSelectPath.
	/// </summary>
	static readonly string[] kTileSelectSounds =
		new string[] { "fx_tile_select_4", "fx_tile_select_3", "fx_tile_select_2", "fx_tile_select_1", "fx_tile_select_0" };
	
	/// <summary>
	/// Indexed by the leading player's AvatarID, so the entries line up with avatar IDs.
	/// </summary>
	static readonly string[] kAttackPrompt =
		new string[] { "vo_bb_attack_alex", "vo_bb_attack_emma", "vo_bb_attack_finn", "vo_bb_attack_rusty", "vo_bb_attack_skully" };
	
	GameObject vfxObject = null;
	State state;
	Vector3 lastTouchPosition;
	float turnTime;
	/// <summary>
	/// Counts down to the next voice prompt; the first one comes 4 seconds into the turn, and
	/// reaching 0 means a prompt is due this frame.
	/// </summary>
	float voPromptTimer = 4.0f;
	
	Prompt promptToAnnounce;
	AudioObject vo = null;
	/// <summary>
	/// Set by the first tap or by playing the tutorial line, so the tutorial plays at most once per
	/// action and never after the player has tapped.
	/// </summary>
	bool moveTutorialGiven = false;
	
	/// <summary>
	/// Seconds spent in Wait before Done; it is only set here, so it counts down once.
	/// </summary>
	float waitTime = 1.0f;
	
	public override object[] GetInitParams() { return null; }
	
	protected override void OnActivate()
	{
		// Each activation starts the prompt cycle at duels.
		promptToAnnounce = Prompt.Duel;
		
		Player player = GamePlayManager.Instance.GetCurrentPlayer();
		
		// Path is shared with later actions, so it is emptied here before either branch refills
		// it.
		GamePlayManager.Instance.Path.Clear();
		CameraController.Instance.SetTarget(player.gameObject.transform.position, true);
		if (player.IsAI == true) {
			// The AI path is chosen at once, so OnUpdate reports Done on the first frame.
			this.SelectAIPath();
			state = State.Done;
		} else {
			// A human path always begins with the player's own cell, so Path.Count - 1 is the
			// number of steps taken.
			GamePlayManager.Instance.Path.Add(player.CellID);
			Planet.Instance.ClearHighlight();
			Planet.Instance.HighlightPlayer(GamePlayManager.Instance.CurrentPlayerID);
			Planet.Instance.HighlightNeighbor(player.CellID);
			Planet.Instance.HighlightPath(GamePlayManager.Instance.Path);
			
			state = State.SelectPath;
			GUIManager.Instance.ShowMovesLeft(true);
			// The free camera lets drags move the view; UpdateSelectPath treats only short touches
			// as taps.
			CameraController.Instance.FreeCamera = true;
		}
	}
	
	protected override bool OnUpdate()
	{
		switch (this.state) {
		case State.SelectPath: UpdateSelectPath(); break;
		case State.Confirmation: UpdateConfirmation(); break;
		case State.Wait: UpdateWait(); break;
		}
		
		return (this.state == State.Done);
	}
	
	protected override void OnCompleted()
	{
		// Removes the end-of-path marker made when the move could end, gives the camera back, and
		// calls AnalyseMoveAction.Reset, whose static flags drive the prompts.
		VFXManager.Instance.DestroyEffect(vfxObject);
		CameraController.Instance.FreeCamera = false;
		AnalyseMoveAction.Reset();
	}
	
	void UpdateSelectPath()
	{
		bool checkCell = false;
		
		if (InputManager.Instance.TouchBegan() == true) {
			lastTouchPosition = InputManager.Instance.TouchPosition();
		} else if (InputManager.Instance.TouchReleased() == true) {
			// A tap is a release within 20 screen units of where the touch began: a 15-unit move
			// counts, a 30-unit move is a drag and is ignored.
			Vector3 delta = lastTouchPosition - InputManager.Instance.TouchPosition();
			if (delta.magnitude < 20.0f) {
				checkCell = true;
			}
		}
		
		if (checkCell == true) {
					
			if (vo != null) {
				vo.Stop();
			}
			// Any tap stops the current voice line, restarts the prompt delay and idle time, and
			// cancels the tutorial and help.
			this.voPromptTimer = SelectPathAction.kVoPromptDelay;
			this.moveTutorialGiven = true;
			this.turnTime = 0.0f;
			MaxHelp.Instance.Hide();

			// user selected a path
			Ray ray = Camera.main.ScreenPointToRay(InputManager.Instance.TouchPosition());
			// When no cell is under the touch, the tap does nothing beyond the reset above.
			Cell cellSelected = Planet.Instance.GetCell(ray);

			if (cellSelected != null) {
				// Default sound when no path change picks another, for example a tap on a cell not
				// adjacent to the path end.
				string soundFXName = "fx_tiletap_sea";
				if (Planet.Instance.IsLand(cellSelected.id) == true) {
					soundFXName = "fx_tiletap_land";
				}
				// Position of the tapped cell in the path, or -1 when it is not on it.
				int index = this.IndexInPath(cellSelected.id);
				if (index != -1) {
					// we clicked a path, so go back if they is going to
					if ((index > 0) && (index == GamePlayManager.Instance.Path.Count - 1)) {
						// Tapping the last cell (not the start) steps back one cell; the camera
						// recentres on the new end and that end's neighbours are highlighted.
						CameraController.Instance.SetTarget(Planet.Instance.GetCell(GamePlayManager.Instance.Path[index - 1]).center, true);
						GamePlayManager.Instance.Path.RemoveAt(index);
						Planet.Instance.ClearHighlight();
						Planet.Instance.HighlightPlayer(GamePlayManager.Instance.CurrentPlayerID);
						Planet.Instance.HighlightNeighbor(GamePlayManager.Instance.Path[index - 1]);
						Planet.Instance.HighlightPath(GamePlayManager.Instance.Path);
						
						// Stepping-back sound: with roll 3 and Count now 2 the index is 3 - 2 = 1.
						// Rolls above 4 count down from 4 instead until Count exceeds 4, after
						// which one shared sound plays.
						if (GameContext.Instance.Get("diceRoll", 1) <= 4) {
							soundFXName = SelectPathAction.kTileSelectSounds[GameContext.Instance.Get("diceRoll", 1) - GamePlayManager.Instance.Path.Count];
						} else if (GamePlayManager.Instance.Path.Count <= 4) {
							soundFXName = SelectPathAction.kTileSelectSounds[4 - GamePlayManager.Instance.Path.Count];
						} else {
							soundFXName = "fx_tile_select_super";
						}
					} else {
						// Tapping an earlier cell, including the start, drops every cell after it;
						// tapping the start with nothing after it leaves the path unchanged.
						CameraController.Instance.SetTarget(cellSelected.center, true);
						
						GamePlayManager.Instance.Path.RemoveRange(index + 1, GamePlayManager.Instance.Path.Count - index - 1);
						Planet.Instance.ClearHighlight();
						Planet.Instance.HighlightPlayer(GamePlayManager.Instance.CurrentPlayerID);
						Planet.Instance.HighlightNeighbor(cellSelected.id);
						Planet.Instance.HighlightPath(GamePlayManager.Instance.Path);
							
						// Same count as when adding: roll 3 with Count 2 gives index 2, one higher
						// than stepping back to the same Count.
						if (GameContext.Instance.Get("diceRoll", 1) <= 4) {
							soundFXName = SelectPathAction.kTileSelectSounds[GameContext.Instance.Get("diceRoll", 1) - GamePlayManager.Instance.Path.Count + 1];
						} else if (GamePlayManager.Instance.Path.Count <= 4) {
							soundFXName = SelectPathAction.kTileSelectSounds[4 - GamePlayManager.Instance.Path.Count + 1];
						} else {
							soundFXName = "fx_tile_select_super";
						}
					}
				} else if ((cellSelected.playerID == -1) ||
				           (cellSelected.playerID == GamePlayManager.Instance.CurrentPlayerID)) {		
					// we are trying to add a path
					// are they neighbors?
					if (Planet.Instance.IsNeighbor(GamePlayManager.Instance.Path[GamePlayManager.Instance.Path.Count - 1], cellSelected.id) == true) {
						CameraController.Instance.SetTarget(cellSelected.center, true);
						
						// add this cell to the path
						GamePlayManager.Instance.Path.Add(cellSelected.id);
						// Adding with roll 3 gives indices 2, 1, 0 as Count reaches 2, 3, 4. Above
						// 4, Count 2 to 4 gives indices 3 to 1, then the shared sound, except the
						// step that makes Count equal roll + 1, which plays the end sound and the
						// avatar's happy voice.
						if (GameContext.Instance.Get("diceRoll", 1) <= 4) {
							soundFXName = SelectPathAction.kTileSelectSounds[GameContext.Instance.Get("diceRoll", 1) - GamePlayManager.Instance.Path.Count + 1];
						} else if (GamePlayManager.Instance.Path.Count <= 4) {
							soundFXName = SelectPathAction.kTileSelectSounds[4 - GamePlayManager.Instance.Path.Count + 1];
						} else if (GameContext.Instance.Get("diceRoll", 1) == (GamePlayManager.Instance.Path.Count - 1)) {
							soundFXName = "fx_tile_select_super_end";
							int avatarID = GamePlayManager.Instance.Players[GamePlayManager.Instance.CurrentPlayerID].AvatarID;
							AudioController.Play(GameSettings.Instance.Characters[avatarID].voHappy);
						} else {
							soundFXName = "fx_tile_select_super";
						}

						// Count includes the start cell, so with roll 3 the move can end once
						// Count is 4, that is three steps; landing on a treasure, card or portal
						// cell also allows ending early.
						bool canEndMove = (GamePlayManager.Instance.Path.Count > GameContext.Instance.Get("diceRoll", 1));
						if (canEndMove == false) {
							foreach (Treasure treasure in GamePlayManager.Instance.Treasures) {
								if (treasure.CellID == cellSelected.id) {
									canEndMove = true;
									break;
								}
							}
						}
						if (canEndMove == false) {
							foreach (int cardCellIndex in GamePlayManager.Instance.CardLocations) {
								if (cardCellIndex == cellSelected.id) {
									canEndMove = true;
									break;
								}
							}
						}
						if (canEndMove == false) {
							foreach (int portalCellIndex in GamePlayManager.Instance.PortalLocations) {
								if (portalCellIndex == cellSelected.id) {
									canEndMove = true;
									// Portal cells also start a glow loop and call Stop on it with
									// 3.2.
									AudioController.Play("fx_tile_glow_loop");
									AudioController.Stop("fx_tile_glow_loop", 3.2f);
									break;
								}
							}
						}
						
						// Walkability is checked first, so a non-walkable cell asks for duel
						// confirmation even when the move could end; neighbours stay unhighlighted
						// while the dialog is open.
						if (cellSelected.walkable == false) {
							MonoSingletonAuto<DialogManager>.Instance.Confirmation("$ConfirmDuel", "$Play",
							                                                       this.OnConfirm, this.OnCancel);
							Planet.Instance.ClearHighlight();
							Planet.Instance.HighlightPlayer(GamePlayManager.Instance.CurrentPlayerID);
							Planet.Instance.HighlightPath(GamePlayManager.Instance.Path);
							
							this.state = State.Confirmation;
						} else if (canEndMove == true) {
							Planet.Instance.ClearHighlight();
							Planet.Instance.HighlightPlayer(GamePlayManager.Instance.CurrentPlayerID);
							Planet.Instance.HighlightPath(GamePlayManager.Instance.Path);
							// Marker orientation: the cell centre is passed as the up vector with
							// the cell's direction as forward, then turned -90 degrees about that
							// same axis; six-sided cells get the hex prefab, any other side count
							// the pentagon one.
							Vector3 cellPos = cellSelected.center;
							Quaternion rotation = new Quaternion();
							rotation.SetLookRotation(cellSelected.direction, cellPos); 
							rotation = Quaternion.AngleAxis(-90.0f, cellPos) * rotation;
							string prefabName = (cellSelected.sides == 6) ? "Last_Hex" : "Last_Pent";
							this.vfxObject = VFXManager.Instance.CreateWorldEffect(prefabName, cellPos, rotation);

							// Taps are no longer read; Wait ends the action after waitTime.
							this.state = State.Wait;
						} else {
							// Move not finished: redraw with the new end's neighbours so the next
							// step can be picked.
							Planet.Instance.ClearHighlight();
							Planet.Instance.HighlightPlayer(GamePlayManager.Instance.CurrentPlayerID);
							Planet.Instance.HighlightNeighbor(cellSelected.id);
							Planet.Instance.HighlightPath(GamePlayManager.Instance.Path);
							
						}
					}			
				}
				// Plays for every tap that hit a cell, whichever branch ran.
				AudioController.Play(soundFXName); 
			}
		} else {
			// No tap this frame: idle time grows and the voice prompt timer runs.
			this.turnTime += Time.deltaTime;
							
			if (this.voPromptTimer > 0.0f) {
				this.voPromptTimer -= Time.deltaTime;
				if (this.voPromptTimer <= 0.0f) {
					this.voPromptTimer = 0.0f;
					// The tutorial line plays only for player 0 in round 1 before any tap; the
					// timer is set to the line's length so the next prompt waits for it to finish.
					if ((GamePlayManager.Instance.Round == 1) && (this.moveTutorialGiven == false) &&
					    (GamePlayManager.Instance.CurrentPlayerID == 0)) {
						this.vo = AudioController.Play("vo_bb_tutorial_move_1");
						this.moveTutorialGiven = true;
						this.voPromptTimer = 17.0f;	// length of audio 
					} else {
						switch (this.promptToAnnounce) {
						case Prompt.Duel:
							// With the leader in range, the line is picked by that leader's
							// avatar; otherwise a generic duel line plays.
							if (AnalyseMoveAction.duelInRange == true) {
								if (AnalyseMoveAction.leaderInRange == true) {
									int leaderID = GamePlayManager.Instance.GetWinningPlayerID();
									vo = AudioController.Play(SelectPathAction.kAttackPrompt[GamePlayManager.Instance.Players[leaderID].AvatarID]);
								} else {
									this.vo = AudioController.Play("vo_bb_duelinrange");
								}
								this.voPromptTimer = SelectPathAction.kVoPromptDelay;
								if (this.turnTime >= SelectPathAction.kDelayB4Max) {
									MaxHelp.Instance.Show(this.vo, MaxHelp.Sequence.LongBlaBla);
								}
							}
							// A category with no flag set leaves the timer at 0 before this add,
							// so on the next frame it falls to zero again and the next category is
							// tried; four empty categories pass in four frames.
							this.promptToAnnounce = Prompt.Treasure;
							// if nothing played then this will stop because it is greater than 0.
							this.voPromptTimer += Time.deltaTime;
							break;
						case Prompt.Treasure:
							if (AnalyseMoveAction.treasuresInRange == true) {
								this.vo = AudioController.Play("vo_bb_treasureinrange");
								this.voPromptTimer = SelectPathAction.kVoPromptDelay;
								if (this.turnTime >= SelectPathAction.kDelayB4Max) {
									MaxHelp.Instance.Show(this.vo, MaxHelp.Sequence.LongBlaBla);
								}
							}
							this.promptToAnnounce = Prompt.Card;
							// if nothing played then this will stop because it is greater than 0.
							this.voPromptTimer += Time.deltaTime;
							break;
						case Prompt.Card:
							if (AnalyseMoveAction.cardsInRange == true) {
								this.vo = AudioController.Play("vo_bb_cardinrange");
								this.voPromptTimer = SelectPathAction.kVoPromptDelay;
								if (this.turnTime >= SelectPathAction.kDelayB4Max) {
									MaxHelp.Instance.Show(this.vo, MaxHelp.Sequence.LongBlaBla);
								}
							}
							this.promptToAnnounce = Prompt.Portal;
							// if nothing played then this will stop because it is greater than 0.
							this.voPromptTimer += Time.deltaTime;
							break;
						case Prompt.Portal:
							if (AnalyseMoveAction.portalInRange == true) {
								this.vo = AudioController.Play("vo_bb_teleportinrange");
								this.voPromptTimer = SelectPathAction.kVoPromptDelay;
								if (this.turnTime >= SelectPathAction.kDelayB4Max) {
									MaxHelp.Instance.Show(this.vo, MaxHelp.Sequence.LongBlaBla);
								}
							}
							this.promptToAnnounce = Prompt.Duel;
							// if nothing played then this will stop because it is greater than 0.
							this.voPromptTimer += Time.deltaTime;
							break;
						}
					}	
				}
			}
		}
	}
	
	/// <summary>
	/// Nothing to poll; the dialog callbacks change the state.
	/// </summary>
	void UpdateConfirmation()
	{
		// see also the OnConfirm and OnCancel methods.
	}
	
	void UpdateWait()
	{
		// The end-of-path marker stays visible during this second and is removed in OnCompleted.
		if (this.waitTime > 0.0f) {
			this.waitTime -= Time.deltaTime;
			if (this.waitTime <= 0.0f) {
				this.state = State.Done;
			}
		}
	}
	
	/// <summary>
	/// AI destination order: a duel target, then the nearest reachable treasure, then at random
	/// cards (rand below 0.2) or portals (above 0.8), then the treasure with the shortest path
	/// found by passing -1 instead of the roll. One random value serves both random checks, so at
	/// most one of them runs.
	/// </summary>
	void SelectAIPath()
	{
		Player currentPlayer = GamePlayManager.Instance.GetCurrentPlayer();
		int diceRoll = GameContext.Instance.Get("diceRoll", 1);
		List<int> selectedPath = null;
		int playerID = GamePlayManager.Instance.CurrentPlayerID;

		// One entry per player slot: null for the AI itself, for players without treasure, for
		// players standing on their own hideout, or when FindPath returns null.
		List<List<int>> playerPaths = new List<List<int>>(GamePlayManager.kMaxPlayers);
		for (int i = 0; i < GamePlayManager.kMaxPlayers; ++i) {
			Player playerToCheck = GamePlayManager.Instance.Players[i];
			if ((i != playerID) && 
			    (playerToCheck.TreasureCollected > 0) && 
			    (playerToCheck.CellID != GameSettings.Instance.HideoutLocations[i])) { 
				playerPaths.Add(Planet.Instance.FindPath(currentPlayer.CellID, playerToCheck.CellID,
				                                         diceRoll));
			} else {
				playerPaths.Add(null);
			}
		}
		int bestMatch = 0;
		// Scans slots starting at the AI's own ID and wrapping. The score is 10 per treasure plus
		// 1 for a human, so a human with 2 treasures (21) beats an AI with 2 (20). Only a strictly
		// higher score replaces, so ties keep the first slot in that order.
		for (int i = 0, j = playerID; i < GamePlayManager.kMaxPlayers; ++i, j = (j + 1) % GamePlayManager.kMaxPlayers) {
			if (playerPaths[j] != null) {
				Player playerOther = GamePlayManager.Instance.Players[j];
				int match = ((playerOther.IsAI == true) ? 0 : 1) + (playerOther.TreasureCollected * 10);
				if (match > bestMatch) {
					bestMatch = match;
					selectedPath = playerPaths[j];
					DebugLog.Print("AI: Pathing to duel target.");
				}
			}
		}

		if (selectedPath == null) {
			for (int i = 0; i < GamePlayManager.Instance.Treasures.Count; ++i) {
				Treasure treasure = GamePlayManager.Instance.Treasures[i];
				List<int> path = Planet.Instance.FindPath(currentPlayer.CellID, treasure.CellID, diceRoll);
				if (path != null) {
					// Only a strictly shorter path replaces, so ties keep the earlier treasure;
					// the card and portal loops use >= so ties keep the later entry.
					if ((selectedPath == null) || ((selectedPath != null) && (selectedPath.Count > path.Count))) {
						selectedPath = path;
						DebugLog.Print("AI: Pathing to treasure.");
					}
				}
			}
		}
		
		float rand = UnityEngine.Random.value;
		if ((selectedPath == null) && (rand < 0.2f) && 
		    (GamePlayManager.Instance.CardLocations.Count > 0)) {
			for (int i = 0; i < GamePlayManager.Instance.CardLocations.Count; ++i) {
				int cellID = GamePlayManager.Instance.CardLocations[i];
				List<int> path = Planet.Instance.FindPath(currentPlayer.CellID, cellID, diceRoll);
				if (path != null) {
					if ((selectedPath == null) || ((selectedPath != null) && (selectedPath.Count >= path.Count))) {
						selectedPath = path;
						DebugLog.Print("AI: Pathing to cards.");
					}
				}
			}
		}
		
		if ((selectedPath == null) && (rand > 0.8f) && 
		    (GamePlayManager.Instance.PortalLocations.Count > 0)) {
			for (int i = 0; i < GamePlayManager.Instance.PortalLocations.Count; ++i) {
				int cellID = GamePlayManager.Instance.PortalLocations[i];
				List<int> path = Planet.Instance.FindPath(currentPlayer.CellID, cellID, diceRoll);
				if (path != null) {
					if ((selectedPath == null) || ((selectedPath != null) && (selectedPath.Count >= path.Count))) {
						selectedPath = path;
						DebugLog.Print("AI: Pathing to portal.");
					}
				}
			}
		}

		if (selectedPath == null) {
			// last chance to route towards everything that is found
			for (int i = 0; i < GamePlayManager.Instance.Treasures.Count; ++i) {
				Treasure treasure = GamePlayManager.Instance.Treasures[i];
				List<int> path = Planet.Instance.FindPath(currentPlayer.CellID, treasure.CellID, -1);
				if ((selectedPath == null) || ((selectedPath != null) && (selectedPath.Count > path.Count))) {
					selectedPath = path;
					DebugLog.Print("AI: Pathing toward the closest treasure.");
				}
			}			
		}
		
		// remove any nodes that we run into while selecting our path
		for (int i = 0; i < GamePlayManager.kMaxPlayers; i++) {
			if (i != playerID) {
				Player otherPlayer = GamePlayManager.Instance.Players[i];
				if (selectedPath.Contains(otherPlayer.CellID) == true) {
					int index = selectedPath.IndexOf(otherPlayer.CellID);
					selectedPath.RemoveRange(index + 1, selectedPath.Count - index - 1);
					DebugLog.Print("AI: Path trimmed to player.");
				}
			}
		}
		// Each cut keeps cells up to and including the first match, so the path stops on the first
		// player, treasure, card or portal it meets; for example [s, a, b, c] with a treasure at b
		// becomes [s, a, b].
		for (int i = 0; i < GamePlayManager.Instance.Treasures.Count; ++i) {
			Treasure treasure = GamePlayManager.Instance.Treasures[i];
			if (selectedPath.Contains(treasure.CellID) == true) {
				int index = selectedPath.IndexOf(treasure.CellID);
				selectedPath.RemoveRange(index + 1, selectedPath.Count - index - 1);
				DebugLog.Print("AI: Path trimmed to treasure.");
			}
		}
		for (int i = 0; i < GamePlayManager.Instance.CardLocations.Count; ++i) {
			int cellID = GamePlayManager.Instance.CardLocations[i];
			if (selectedPath.Contains(cellID) == true) {
				int index = selectedPath.IndexOf(cellID);
				selectedPath.RemoveRange(index + 1, selectedPath.Count - index - 1);
				DebugLog.Print("AI: Path trimmed to card.");
			}
		}
		for (int i = 0; i < GamePlayManager.Instance.PortalLocations.Count; ++i) {
			int cellID = GamePlayManager.Instance.PortalLocations[i];
			if (selectedPath.Contains(cellID) == true) {
				int index = selectedPath.IndexOf(cellID);
				selectedPath.RemoveRange(index + 1, selectedPath.Count - index - 1);
				DebugLog.Print("AI: Path trimmed to portal.");
			}
		}
		
		// Copies at most diceRoll + 1 cells (indices 0 to diceRoll), fewer if the trimmed path is
		// shorter.
		for (int i = 0; i <= diceRoll && i < selectedPath.Count; ++i) {
			GamePlayManager.Instance.Path.Add(selectedPath[i]);
		}
	}
	
	/// <summary>
	/// Linear search returning the first position of the cell in Path, or -1.
	/// </summary>
	int IndexInPath(int cellIndex)
	{
		int index = -1;
		for (int i = 0; i < GamePlayManager.Instance.Path.Count; ++i) {
			int cell = GamePlayManager.Instance.Path[i];
			if (cell == cellIndex) {
				index = i;
				break;
			}
		}
		
		return index;
	}

	/// <summary>
	/// Dialog confirm: the duel cell stays in Path and the action ends.
	/// </summary>
	void OnConfirm()
	{
		this.state = State.Done;
	}
	
	void OnCancel()
	{
		// Dialog cancel: drop the non-walkable cell just added and restore the highlights around
		// the new end.
		int index = GamePlayManager.Instance.Path.Count - 1;
		CameraController.Instance.SetTarget(Planet.Instance.GetCell(GamePlayManager.Instance.Path[index - 1]).center, true);	
		
		GamePlayManager.Instance.Path.RemoveAt(index);
		Planet.Instance.ClearHighlight();
		Planet.Instance.HighlightPlayer(GamePlayManager.Instance.CurrentPlayerID);
		Planet.Instance.HighlightNeighbor(GamePlayManager.Instance.Path[index - 1]);
		Planet.Instance.HighlightPath(GamePlayManager.Instance.Path);
		
		// The sound is chosen as for stepping back in UpdateSelectPath, rolls above 4 included.
		int roll = GameContext.Instance.Get("diceRoll", 1), count = GamePlayManager.Instance.Path.Count;
		string soundFXName = (roll <= 4) ? kTileSelectSounds[roll - count] : (count <= 4) ? kTileSelectSounds[4 - count] : "fx_tile_select_super";
		AudioController.Play(soundFXName); 
		
		// Input resumes from the shortened path.
		this.state = State.SelectPath;
	}
	
	/// <summary>
	/// SelectPath takes input, Confirmation waits for the dialog, Wait holds the marker, Done ends
	/// the action.
	/// </summary>
	enum State
	{
		SelectPath,
		Confirmation,
		Wait,
		Done
	}
	
}

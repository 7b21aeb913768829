using UnityEngine;

/// <summary>
/// Turn action that shows the spinner and finishes when the spin is done; the result is read from
/// the "diceRoll" context value.
/// </summary>
public class SpinnerMiniGame : TurnAction
{
	//member variables
	enum State
	{
		Spin,
		Done
	}

	private Spinner spinner;
	private State state;

	public SpinnerMiniGame() : base() {}
	public override object[] GetInitParams() { return null; }

	protected override void OnActivate()
	{
		//create spinner
		var position = new Vector3(0.0f, 0.0f, 0.0f);
		var spinnerProp = MonoSingleton<PropManager>.Instance.CreateProp("Spinner", position, Quaternion.identity);
		spinner = spinnerProp.GetComponent<Spinner>();

		//reset dice roll
		Singleton<GameContext>.Instance.Set("diceRoll", -1);

		//play spinner
		state = State.Spin;

		//hide movies-left remaining
		MonoSingleton<GUIManager>.Instance.ShowMovesLeft(false);
		MonoSingleton<GUIManager>.Instance.FadeIn();

		//enable pause button
		MonoSingleton<PauseButton>.Instance.Show();

		MonoSingleton<LightManager>.Instance.EnableLight(LightManager.State.SpinnerMiniGame);
	}

	protected override bool OnUpdate()
	{
		//wait until mini-game ends then make a dice-roll
		switch (state)
		{
		case State.Spin:
			
			//wait until always fixed-spin finish
			if (spinner.IsDone())
				state = State.Done;
			
			break;
		}

		return (state == State.Done);
	}

	/// <summary>
	/// Restores the default lighting and fades the GUI that OnActivate faded in.
	/// </summary>
	protected override void OnCompleted()
	{
		//destroy the spinner game object
		MonoSingleton<PropManager>.Instance.DestroyProp(spinner.gameObject);
		MonoSingleton<GUIManager>.Instance.FadeOut();
		MonoSingleton<LightManager>.Instance.EnableLight(LightManager.State.Default);
	}

} //end of class

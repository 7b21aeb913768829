/// <summary>
/// Plays one named audio clip when activated and reports done on the first update. GetInitParams
/// returns the clip name as its only parameter.
/// </summary>
public class AudioAction : TurnAction
{
	enum State
	{
		Done
	}

	State state;

	string clip;

	public AudioAction(string clip)
	{
		this.clip = clip;
	}

	public override object[] GetInitParams()
	{
		object[] paramList = new object[1];
		paramList[0] = clip;
		return paramList;
	}

	protected override void OnActivate()
	{
		AudioController.Play(clip);
		state = State.Done;
	}

	protected override bool OnUpdate()
	{
		return state == State.Done;
	}

	protected override void OnCompleted()
	{
	}
}

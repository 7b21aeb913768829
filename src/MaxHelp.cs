using UnityEngine;

/// <summary>
/// Max, the helper who talks over a voice-over; callers hide him when the player acts or the step
/// ends.
/// </summary>
public class MaxHelp : MonoSingleton<MaxHelp>
{
	/// <summary>
	/// Talking animation to play; the clip has the same name as the value.
	/// </summary>
	public enum Sequence
	{
		Tutorial,
		LongBlaBla,
		ShortBlaBla
	}

	public Animation maxAnimation;

	void Awake()
	{
		DoesInstanceExist();
		NGUITools.SetActive(gameObject, false);
	}

	public void Show(AudioObject vo, Sequence sequence)
	{
		NGUITools.SetActive(gameObject, true);
		if (maxAnimation != null)
		{
			maxAnimation.Play(sequence.ToString());
		}
	}

	public void Hide()
	{
		// The voice-over belongs to the caller, which stops it itself.
		NGUITools.SetActive(gameObject, false);
	}
}

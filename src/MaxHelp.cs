using UnityEngine;

/// <summary>
/// Max, the helper who talks over a voice-over and leaves once it has finished; callers hide him
/// sooner when the player acts or the step ends.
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

	AudioObject vo;
	string voID;

	void Awake()
	{
		DoesInstanceExist();
		NGUITools.SetActive(gameObject, false);
	}

	void Update()
	{
		// Finished: neither playing nor paused, or the pooled object now plays another sound.
		if (vo != null && ((!vo.IsPlaying() && !vo.IsPaused()) || vo.audioID != voID))
		{
			Hide();
		}
	}

	public void Show(AudioObject vo, Sequence sequence)
	{
		this.vo = vo;
		voID = vo != null ? vo.audioID : null;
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

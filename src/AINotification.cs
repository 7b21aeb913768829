/*
 * Displays a two-line notice tinted in a character's colour, then closes itself after about two
 * seconds. Show fills in the text and restarts the timer. Update runs only while the object is
 * active; it counts up and, when time runs out, invokes the stored callback before Hide
 * deactivates the object.
 */
using UnityEngine;

public class AINotification : MonoSingleton<AINotification>
{
	public UILabel notificationLabel0;
	public UILabel notificationLabel1;
	public TweenScale parentScale;

	private float timer;
	private System.Action callComplete;

	void Awake()
	{
		DoesInstanceExist();
		NGUITools.SetActive(gameObject, false);
	}

	void Update()
	{
		if (timer < 2.0f)
		{
			timer += Time.deltaTime;
		}
		else
		{
			// complete
			if (callComplete != null)
				callComplete();
			// Deactivating here stops Update, so the callback fires once per Show.
			Hide();
		}
	}

	public void Show(int AvatarID, string Line1Message ,string Line2Message, System.Action onComplete)
	{
		callComplete = onComplete;

		parentScale.Reset();
		parentScale.Play(true);
		
		string line1Text =	MonoSingleton<StringTableManager>.Instance.GetText(Line1Message);
		string line2Text =	MonoSingleton<StringTableManager>.Instance.GetText(Line2Message);
		// AvatarID indexes Characters directly, so it must be a valid index.
		string playerName = MonoSingleton<GameSettings>.Instance.Characters[AvatarID].name;

		notificationLabel0.effectColor = MonoSingleton<GameSettings>.Instance.Characters[AvatarID].color;
		notificationLabel1.effectColor = MonoSingleton<GameSettings>.Instance.Characters[AvatarID].color;

		notificationLabel0.text = line1Text.Replace("{Player}", playerName);
		notificationLabel1.text = line2Text.Replace("{Player}", playerName);

		timer = 0;

		NGUITools.SetActive(gameObject, true);
	}

	public void Hide()
	{
		NGUITools.SetActive(gameObject, false); 
	}
}

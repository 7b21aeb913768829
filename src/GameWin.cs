/*
 * Shows the end-of-game win screen for the current player and reports an achievement. Show hides
 * the HUD, widens the camera to a 170 field of view, picks the bust by AvatarID, tints the label
 * and ray materials in the player's colour and plays the panel animation. Until EOA or a skip sets
 * shutdown, Update counts time and shows a skip prompt after six seconds. After shutdown it waits
 * for the end-game voice line to stop, then calls the callback once.
 */
using UnityEngine;
using System.Collections.Generic;
public class GameWin : MonoSingleton<GameWin>
{
	public UILabel YouWonTheGameLabel;
	public Animation PanelAnimation;
	public UISprite playerBust;
	public List<GameObject> Rays;
	public GameObject BackPanel;

	public List<string> playerBustsNames;

	bool shutdown = false;
    bool skip = false;

    private float timer = 0f;
    private readonly float kSkipTime = 6f; 

	System.Action callComplete;

	void Awake()
	{
		DoesInstanceExist();
        NGUITools.SetActive(gameObject, false);
	}
	// Use this for initialization
	void Start ()
    {
        YouWonTheGameLabel.text = MonoSingleton<StringTableManager>.Instance.GetText("$WinsTheGame");
	}
	
	// Update is called once per frame
	void Update ()
    {
		if (shutdown)
		{
			if(!AudioController.IsPlaying("vo_bb_win_endgame"))
			{
				if (callComplete != null)
				{
					callComplete();
					callComplete = null;

                    if (!skip)
                    {
                        DebugLog.Print("Achievement: We're Rich Max!");
                        // The achievement is reported only when the screen ended without a skip.
                        MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.EndGameTut, 1, 1);
                    }
				}
			}
		}
        else
        {
            timer += Time.deltaTime;
            if (timer >= kSkipTime)
            {
                MonoSingleton<ReadyPromptPanel>.Instance.Show("$Skip", OnSkip);
            }
        }
	}

	public void Show(System.Action onComplete)
	{		
		//Hid Buttons
		MonoSingleton<MovesLeft>.Instance.Hide();
		MonoSingleton<PlayerInfo>.Instance.Hide();
		MonoSingleton<PauseButton>.Instance.Hide();
		MonoSingleton<Timer>.Instance.Hide();
		MonoSingleton<BillHealth>.Instance.Hide();
		
		MonoSingleton<CameraController>.Instance.gameObject.camera.fieldOfView = 170;
		
		callComplete = onComplete;

		int characterIndex = MonoSingleton<GamePlayManager>.Instance.GetCurrentPlayer().AvatarID;
		// playerBustsNames needs an entry for every avatar index.
		playerBust.spriteName = playerBustsNames[characterIndex];
		playerBust.MakePixelPerfect();

		shutdown = false;
        
		
		//Change Color
		YouWonTheGameLabel.color = MonoSingleton<GameSettings>.Instance.Characters[characterIndex].color;
		
		//Change the Color of the Color Extrustion shader stuff
		foreach( GameObject ray in Rays)
		{
			foreach (MeshRenderer childObjectRenderer in ray.GetComponentsInChildren<MeshRenderer>())
			{
				// Renderer.materials returns per-renderer instances, so the tint stays on these
				// rays.
				childObjectRenderer.materials[0].color = YouWonTheGameLabel.color;
			}
		}

        NGUITools.SetActive(gameObject, true);
		PlayStartAnimation();
	}

	void PlayStartAnimation()
	{
		PanelAnimation.Rewind();
		PanelAnimation.Play();
	}

    void OnSkip()
    {
        AudioController.Stop("vo_bb_win_endgame", 1.5f);
        // Stopping the voice line lets the shutdown branch in Update proceed once it is no longer
        // playing.
        shutdown = true;
        skip = true;
    }
	
	void EOA(){ shutdown = true; }
}

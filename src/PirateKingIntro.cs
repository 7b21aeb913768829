using UnityEngine;

/// <summary>
/// Boss intro panel that runs its animations and then invokes the caller's confirm callback once.
/// </summary>
public class PirateKingIntro : MonoSingleton<PirateKingIntro>
{
    // Labels
    public UILabel FaceBarnacleBillLabel0;
    public UILabel FaceBarnacleBillLabel1;

    // Objects with animations to be played.
    public Animation PanelAnimation;
    public GameObject StarsOfGlory;
    public TweenRotation RotationDriver;
    public ParticleSystem pirateSmoke;

    // On confirm call.
    private System.Action callConfirm = null;
    /// <summary>
    /// Set by the animation event EOA to request closing on the next Update.
    /// </summary>
    private bool doClose = false;

    //======== UNITY API.

    void Awake()
    {
        DoesInstanceExist();
        // Deactivating in Awake keeps the panel hidden from the first frame until Show is called.
        NGUITools.SetActive(gameObject, false);
    }

    void Start()
    {
        // Initialize labels.
        FaceBarnacleBillLabel0.text = MonoSingleton<StringTableManager>.Instance.GetText("$FaceThePirateKing0");
        FaceBarnacleBillLabel1.text = MonoSingleton<StringTableManager>.Instance.GetText("$FaceThePirateKing1");

    }

    void Update()
    {
        // Keep rotating star of glory.
        StarsOfGlory.transform.rotation = RotationDriver.rotation;

        // Wait for all animations to finish.
        // Then close window.
        if ((PanelAnimation != null && !PanelAnimation.isPlaying) || doClose)
        {
            // Close runs when the panel animation has stopped or EOA fired; Close hides the panel,
            // so Update stops and the callback fires only once per Show.
            Close();
        }
    }


    //======== CLASS API.

    //
    // Shows the panel.
    //
    public void Show(System.Action onConfirm)
    {
        // Store callback.
        callConfirm = onConfirm;

        // Hide moves, players, pause buttons.
        MonoSingleton<MovesLeft>.Instance.Hide();
        MonoSingleton<PauseButton>.Instance.Hide();
        MonoSingleton<PlayerInfo>.Instance.Hide();

        // Reset so a close requested during a previous showing does not end this one at once.
        doClose = false;
        NGUITools.SetActive(gameObject, true);
        PlayStartAnimation();

        // Act out pirate smoke.
        pirateSmoke.Simulate(0);
        pirateSmoke.Play();
    }

    private void PlayStartAnimation()
    {
        Transform[] allChildren = gameObject.GetComponentsInChildren<Transform>(true);
        foreach (Transform child in allChildren)
        {
            UITweener tween = child.GetComponent<UITweener>();
            if (tween != null)
            {
                tween.Reset();
                tween.Play(true);
                tween.enabled = true;
            }
        }

        // Reset and start the animation on this panel. Orchestrates all the other animation events.
        PanelAnimation.Rewind();
        PanelAnimation.Play();
    }

    //
    // Hides the panel.
    //
    public void Hide()
    {
        // Reset variables
        callConfirm = null;

        // The object is deactivated, so Update no longer runs and cannot call Close again.
        NGUITools.SetActive(gameObject, false);
    }

    //
    // Close the panel and call the confirm callback.
    //
    private void Close()
    {
        if (callConfirm != null)
        {
            callConfirm.Invoke();
        }
        Hide();
    }

    // Called when PirateKingIntro animation is done.
    private void EOA()
    {
        doClose = true;
    }
}

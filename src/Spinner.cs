/*
 * Runs a dice spinner whose result is a value from 1 to 4. Awake starts the intro clip while the
 * camera zooms toward a 60-degree field of view. In Idle a human player presses the button or
 * drags the wheel, and a flick or a released press sets a random spin speed, while an AI player
 * spins at once. FixedUpdate decays that speed; when it is nearly zero, SetDiceRoll reads the
 * wheel angle and ticker tilt and stores diceRoll in GameContext. After two seconds the exit clip
 * and zoom-out play, then the matching voice line. UpdateTicker runs every frame, clacking over
 * each 22.5-degree segment.
 */
using UnityEngine;
using System.Collections.Generic;

public class Spinner : MonoBehaviour
{
    enum State
    {
        Inactive,

        Enter,
        Idle,
        Drag,
        Pressed,
        Spin,
        Stopped,
        Exit,
        
        Done
    }

    enum TickerState
    {
        Neutral,
        CheckRight,
        CheckLeft,
        TiltRight,
        TiltLeft,
        Snap
    }
    
    /// <summary>
    /// Seconds the stopped wheel stays on screen before the exit clip starts.
    /// </summary>
    readonly float kDisplayTime = 2.0f;
    /// <summary>
    /// zoom changes by 3 per second, so a full zoom in or out takes about a third of a second.
    /// </summary>
    readonly float kZoomSpeed = 3.0f;
    /// <summary>
    /// Seconds of untouched idle between spoken spin prompts.
    /// </summary>
    readonly float kPromptInterval = 4.0f;

    /// <summary>
    /// Indexed by diceRoll minus 1, so the arrays cover rolls 1 to 4. kVOAIResult is used when the
    /// current player is AI.
    /// </summary>
    readonly string[] kVOResult = new string[] { "vo_bb_move1", "vo_bb_move2", "vo_bb_move3", "vo_bb_move4" };
    readonly string[] kVOAIResult = new string[] { "vo_bb_ai_move1", "vo_bb_ai_move2", "vo_bb_ai_move3", "vo_bb_ai_move4" };

    /// <summary>
    /// ticker, wheel and button are read in Awake, so they have to be assigned before it runs, and
    /// wheel and button need colliders.
    /// </summary>
    public GameObject ticker;
    public GameObject wheel;
    public GameObject button;

    Animation myAnimation;

    Collider wheelCollider;
    Collider buttonCollider;

    Transform tickerTransform;
    Transform wheelTransform;
    Transform buttonTransform;

    GameObject spinEffect;

    /// <summary>
    /// Clip names in the Animation component's order. animations[0] plays on entry and
    /// animations[1] on exit.
    /// </summary>
    List<string> animations;

    State state;

    TickerState tickerState;

    Vector3 buttonLocalPosition;
    /// <summary>
    /// Unit vector from the wheel centre to the last touch, flattened onto the wheel plane, used to
    /// measure drag angles between frames.
    /// </summary>
    Vector3 previousDirection;

    /// <summary>
    /// Spin speed passed to RotateAround each frame. Its sign gives the direction, and FixedUpdate
    /// decays it while spinning.
    /// </summary>
    float rotationSpeed;

    /// <summary>
    /// Press depth from 0 to 1. At 1 the button sits 0.01 units down along its up axis.
    /// </summary>
    float buttonOffset;
    float stopTimer;

    float defaultFOV;
    /// <summary>
    /// At 0 the camera keeps its original field of view, and at 1 it uses 60 degrees. FixedUpdate
    /// blends between the two.
    /// </summary>
    float zoom;

    float promptTimer;

    bool voPlayed;

    /// <summary>
    /// Prompts played since the last touch. The third and later ones also show MaxHelp.
    /// </summary>
    int promptCount;

    void Awake()
    {
        myAnimation = GetComponentInChildren<Animation>();

        wheelCollider = wheel.collider;
        buttonCollider = button.collider;

        tickerTransform = ticker.transform;

        wheelTransform = wheel.transform;
        buttonTransform = button.transform;

        animations = new List<string>();
        foreach (AnimationState clip in myAnimation)
        {
            animations.Add(clip.name);
        }

        buttonLocalPosition = buttonTransform.localPosition;
        // Random starting orientation, so the wheel does not always begin in the same place.
        wheelTransform.RotateAround(wheelTransform.up, Random.Range(0.0f, 180.0f));

        if (SingletonMonoBehaviour<AudioController>.DoesInstanceExist())
        {
            AudioController.Play("fx_spinner_appear");
        }

        myAnimation.Play(animations[0]);
        state = State.Enter;

        // Saved so OnDestroy can restore the camera after the zoom has changed it.
        defaultFOV = MonoSingleton<CameraController>.Instance.gameObject.camera.fieldOfView;
        zoom = 0.0f;

        promptTimer = kPromptInterval;
        voPlayed = false;
    }

    void OnDestroy()
    {
        //clean up vfx
        if (MonoSingleton<VFXManager>.DoesInstanceExist() && spinEffect != null)
        {
            // Detached first so the effect is not destroyed along with the wheel it was parented
            // to.
            spinEffect.transform.parent = null;
            MonoSingleton<VFXManager>.Instance.DestroyEffect(spinEffect);
        }

        if (SingletonMonoBehaviour<AudioController>.DoesInstanceExist())
        {
            AudioController.Stop("fx_spinner_loop");
        }

        if (MonoSingleton<CameraController>.DoesInstanceExist())
        {
            MonoSingleton<CameraController>.Instance.gameObject.camera.fieldOfView = defaultFOV;
        }
    }

    void Update()
    {
        switch (state)
        {
            case State.Enter:
            {
                // Enter ends only when the intro clip has finished and the zoom has reached 1.
                if (zoom < 1.0f)
                {
                    zoom += Time.deltaTime * kZoomSpeed;
                    if (zoom >= 1.0f)
                    {
                        zoom = 1.0f;
                    }
                }

                if (!myAnimation.isPlaying && zoom >= 1.0f)
                {
                    state = State.Idle;
                }

                break;
            }
            case State.Idle:
            {
                // An AI player skips input and goes straight to Pressed, which starts the spin on
                // the next frame.
                if (MonoSingleton<GamePlayManager>.Instance.GetCurrentPlayer().IsAI)
                {
                    state = State.Pressed;
                }
                else if (MonoSingleton<InputManager>.Instance.TouchBegan())
                {
                    if (AudioController.IsPlaying("vo_bb_spinprompt"))
                    {
                        AudioController.Stop("vo_bb_spinprompt");
                    }
                    // Any touch, even one that misses the spinner, stops the spoken prompt, hides
                    // help and restarts the prompt count.
                    MonoSingleton<MaxHelp>.Instance.Hide();
                    promptCount = 0;

                    Vector3 position = MonoSingleton<InputManager>.Instance.TouchPosition();
                    Ray ray = MonoSingleton<HUDCamera>.Instance.myCamera.ScreenPointToRay(position);

                    RaycastHit hit = new RaycastHit();
                    // The button is tested before the wheel, so a touch over both counts as a
                    // press. Rays from the HUD camera reach 10 units.
                    if (buttonCollider.Raycast(ray, out hit, 10.0f))
                    {
                        state = State.Pressed;
                    }
                    else if (wheelCollider.Raycast(ray, out hit, 10.0f))
                    {
                        // Flattening the hit onto the wheel plane makes the direction from the
                        // centre measure only rotation about the wheel's up axis.
                        Plane plane = new Plane(wheelTransform.up, wheelTransform.position);
                        Vector3 projected = Helper.ProjectPointOnPlane(plane, hit.point);
                        Vector3 line = projected - wheelTransform.position;
                        previousDirection = line.normalized;

                        state = State.Drag;
                    }
                }
                else if (promptTimer <= 0.0f)
                {
                    // promptTimer stops at 0, so the prompt plays on the first idle frame after
                    // the interval runs out, and the timer then restarts. With a 4 s interval, the
                    // third prompt, which also shows help, comes after about 12 s without a touch.
                    if (!voPlayed)
                    {
                        AudioObject prompt = AudioController.Play("vo_bb_spinprompt");
                        voPlayed = true;
                        ++promptCount;

                        if (promptCount >= 3)
                        {
                            MonoSingleton<MaxHelp>.Instance.Show(prompt, MaxHelp.Sequence.ShortBlaBla);
                        }
                    }
                    promptTimer = kPromptInterval;
                    voPlayed = false;
                }
                else
                {
                    promptTimer -= Time.deltaTime;
                    if (promptTimer <= 0.0f)
                    {
                        promptTimer = 0.0f;
                    }
                }

                break;
            }
            case State.Drag:
            {
                // Lifting the finger, or sliding off the wheel, returns to Idle without spinning.
                if (MonoSingleton<InputManager>.Instance.TouchReleased())
                {
                    state = State.Idle;
                    break;
                }

                Vector3 position = MonoSingleton<InputManager>.Instance.TouchPosition();
                Ray ray = MonoSingleton<HUDCamera>.Instance.myCamera.ScreenPointToRay(position);

                RaycastHit hit = new RaycastHit();

                if (wheelCollider.Raycast(ray, out hit, 10.0f))
                {
                    Plane plane = new Plane(wheelTransform.up, wheelTransform.position);
                    Vector3 projected = Helper.ProjectPointOnPlane(plane, hit.point);
                    Vector3 line = projected - wheelTransform.position;
                    Vector3 direction = line.normalized;
                    
                    float dot = Vector3.Dot(previousDirection, direction);
                    // Skips matching directions. Mathf.Acos is only defined up to 1, and a dot
                    // product rounded just above 1 would give NaN.
                    if (dot < 1.0f)
                    {
                        // The z of the cross product picks the turn direction, so the wheel
                        // follows the finger's sense of motion.
                        float sign = (Vector3.Cross(previousDirection, direction).z < 0) ? 1.0f : -1.0f;
                        float angle = Mathf.Acos(dot) * Mathf.Rad2Deg;
                        // More than 20 degrees in one frame counts as a flick and starts a spin at
                        // 80 to 100 in the drag's direction. Smaller moves turn the wheel by
                        // exactly the dragged angle: a 12-degree drag turns it 12 degrees.
                        if (angle > 20.0f)
                        {
                            rotationSpeed = sign * Random.Range(80.0f, 100.0f);

                            state = State.Spin;
                            spinEffect = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Spinner_Spin", wheelTransform.position + 0.1f * wheelTransform.up, wheelTransform.rotation);
                            spinEffect.transform.parent = wheelTransform;
                            AudioController.Play("fx_spinner_loop");
                        }
                        else
                        {
                            wheelTransform.RotateAround(wheelTransform.up, sign * angle * Mathf.Deg2Rad);
                        }
                    }

                    previousDirection = direction;
                }
                else
                {
                    state = State.Idle;
                }

                break;
            }
            case State.Pressed:
            {
                // AI spins are slower, 20 to 40, and need no touch.
                if (MonoSingleton<GamePlayManager>.Instance.GetCurrentPlayer().IsAI)
                {
                    rotationSpeed = Random.Range(20.0f, 40.0f);

                    state = State.Spin;
                    spinEffect = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Spinner_Spin", wheelTransform.position + 0.1f * wheelTransform.up, wheelTransform.rotation);
                    spinEffect.transform.parent = wheelTransform;
                    AudioController.Play("fx_spinner_loop");
                }
                else if (MonoSingleton<InputManager>.Instance.TouchReleased())
                {
                    AudioController.Play("fx_spinner_press");
                    Vector3 position = MonoSingleton<InputManager>.Instance.TouchPosition();
                    Ray ray = MonoSingleton<HUDCamera>.Instance.myCamera.ScreenPointToRay(position);

                    RaycastHit hit = new RaycastHit();
                    // A human press spins only if the finger is still over the button when
                    // released, and always in the positive direction.
                    if (buttonCollider.Raycast(ray, out hit, 10.0f))
                    {
                        rotationSpeed = Random.Range(80.0f, 100.0f);

                        state = State.Spin;
                        spinEffect = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Spinner_Spin", wheelTransform.position + 0.1f * wheelTransform.up, wheelTransform.rotation);
                        spinEffect.transform.parent = wheelTransform;
                        AudioController.Play("fx_spinner_loop");
                    }
                    else
                    {
                        state = State.Idle;
                    }
                }
                break;
            }
            case State.Spin:
            {
                wheelTransform.RotateAround(wheelTransform.up, rotationSpeed * Time.deltaTime);

                // Below 0.1 the wheel counts as stopped. The result is read at once, while the
                // ticker state still matches where the wheel came to rest.
                if (Mathf.Abs(rotationSpeed) < 0.1f)
                {
                    SetDiceRoll();

                    // The particles are switched off here, but the effect object stays until the
                    // display time ends.
                    Helper.ActivateParticleSystems(spinEffect, false);
                    AudioController.Stop("fx_spinner_loop");
                    AudioController.Play("fx_spinner_stop");

                    stopTimer = kDisplayTime;
                    state = State.Stopped;
                }
                break;
            }
            case State.Stopped:
            {
                stopTimer -= Time.deltaTime;
                if (stopTimer <= 0.0f)
                {
                    // After kDisplayTime the spin effect is removed and the exit clip starts.
                    spinEffect.transform.parent = null;
                    MonoSingleton<VFXManager>.Instance.DestroyEffect(spinEffect);
                    AudioController.Play("fx_spinner_disappear");

                    myAnimation.Play(animations[1]);
                    state = State.Exit;
                }
                break;
            }
            case State.Exit:
            {
                if (zoom > 0.0f)
                {
                    zoom -= Time.deltaTime * kZoomSpeed;
                    if (zoom <= 0.0f)
                    {
                        zoom = 0.0f;
                    }
                }

                // Done needs both the exit clip to finish and the zoom to reach 0.
                if (!myAnimation.isPlaying && zoom <= 0.0f)
                {
                    state = State.Done;
                    bool isAI = MonoSingleton<GamePlayManager>.Instance.Players[MonoSingleton<GamePlayManager>.Instance.CurrentPlayerID].IsAI;
                    // GameContext returns 1 when diceRoll is unset, which picks the first voice
                    // line. SetDiceRoll stores only 1 to 4, matching the four entries.
                    string vo = isAI ? kVOAIResult[(Singleton<GameContext>.Instance.Get("diceRoll", 1) - 1)] : kVOResult[(Singleton<GameContext>.Instance.Get("diceRoll", 1) - 1)];
                    AudioController.Play(vo);
                }

                break;
            }
        }

        // Runs in every state, so the ticker also reacts to dragging and to a wheel at rest.
        UpdateTicker();
    }

    void FixedUpdate()
    {
        // Decaying once per physics step keeps the slowdown independent of frame rate. From 90,
        // the speed takes about 223 steps to fall below 0.1, roughly 4.5 s at Unity's default 0.02
        // s step.
        if (state == State.Spin)
        {
            rotationSpeed *= 0.97f;
        }

        if (state == State.Pressed)
        {
            if (buttonOffset < 1.0f)
            {
                // Inside FixedUpdate, Time.deltaTime is the fixed step, so the button travels
                // fully in or out in about 0.05 s.
                buttonOffset += Time.deltaTime * 20.0f;
                if (buttonOffset >= 1.0f)
                {
                    buttonOffset = 1.0f;
                }
            }
        }
        else if (buttonOffset > 0.0f)
        {
            buttonOffset -= Time.deltaTime * 20.0f;
            if (buttonOffset <= 0.0f)
            {
                buttonOffset = 0.0f;
            }
        }
        buttonTransform.localPosition = buttonLocalPosition - (buttonTransform.up * buttonOffset * 0.01f);

        // For example, an original field of view of 40 at zoom 0.5 gives 50.
        MonoSingleton<CameraController>.Instance.gameObject.camera.fieldOfView = defaultFOV + (60.0f - defaultFOV) * zoom;
    }

    void UpdateTicker()
    {
        // localEulerAngles.y lies in [0, 360), so snap runs from 0 to 15 and diff, the position
        // inside the current 22.5-degree segment, runs from 0 up to 22.5. For example, 100 degrees
        // gives snap 4 and diff 10.
        float wheelAngleY = wheelTransform.localEulerAngles.y;
        int snap = Mathf.FloorToInt(wheelAngleY / 22.5f);

        float diff = wheelAngleY - snap * 22.5f;

        switch (tickerState)
        {
            case TickerState.Neutral:
            {
                // A wheel spinning faster than 5 tilts the ticker toward the spin direction at
                // once. A slower one starts checking only once diff leaves the 10 to 12.5 band.
                if (Mathf.Abs(rotationSpeed) > 5.0f)
                {
                    if (rotationSpeed > 0.0f)
                    {
                        tickerState = TickerState.TiltRight;
                    }
                    else
                    {
                        tickerState = TickerState.TiltLeft;
                    }
                }
                else if (diff > 12.5f)
                {
                    tickerState = TickerState.CheckRight;
                }
                else if (diff < 10.0f)
                {
                    tickerState = TickerState.CheckLeft;
                }
                break;
            }
            case TickerState.CheckRight:
            {
                // CheckRight and CheckLeft add hysteresis. The ticker tilts only when diff passes
                // 19.5 or drops below 3, and it falls back to Neutral if the wheel turns back past
                // 12.5 or 10.
                if (diff > 19.5f)
                {
                    tickerState = TickerState.TiltRight;
                }
                else if (diff < 12.5f)
                {
                    tickerState = TickerState.Neutral;
                }
                break;
            }
            case TickerState.CheckLeft:
            {
                if (diff < 3.0f)
                {
                    tickerState = TickerState.TiltLeft;
                }
                else if (diff > 10.0f)
                {
                    tickerState = TickerState.Neutral;
                }
                break;
            }
            case TickerState.TiltRight:
            {
                // t runs from 0 at diff 19.5, through the segment boundary, to 1 at diff 10, which
                // is 13 degrees in all. z goes from the 36-degree rest angle to -28; at diff 0 it
                // is about 21.
                float t = ((diff < 10.0f) ? (3.0f + diff) : (diff - 19.5f)) / 13.0f;
                float z = 36.0f - t * 64.0f;

                tickerTransform.localEulerAngles = new Vector3(0.0f, z, 0.0f);

                // Once diff moves past 10, the tooth has passed and the ticker snaps back. If it
                // entered from a fast spin with diff already in this range, it goes to Snap on its
                // first frame.
                if (diff <= 19.5f && diff > 10.0f)
                {
                    tickerState = TickerState.Snap;
                }
                break;
            }
            case TickerState.TiltLeft:
            {
                // Mirror of TiltRight: t is 0 at diff 3, 3/13 at the boundary and 1 at diff 12.5,
                // so z rises from 36 to 100.
                float t = ((diff < 3.0f) ? (3.0f - diff) : (25.5f - diff)) / 13.0f;
                float z = 36.0f + t * 64.0f;

                tickerTransform.localEulerAngles = new Vector3(0.0f, z, 0.0f);

                if (diff >= 3.0f && diff < 12.5f)
                {
                    tickerState = TickerState.Snap;
                }
                break;
            }
            case TickerState.Snap:
            {
                // Returns the ticker to its 36-degree rest angle and clacks once for each passed
                // segment. The clack is silent while the game is paused.
                tickerTransform.localEulerAngles = new Vector3(0.0f, 36.0f, 0.0f);
                tickerState = TickerState.Neutral;
                if (!MonoSingleton<GamePlayManager>.Instance.Paused)
                {
                    AudioController.Play("fx_spinner_clack");
                }
                break;
            }
        }
    }

    void SetDiceRoll()
    {
        // Every angle in [0, 360) falls into exactly one of the four branches, so roll always ends
        // as 1 to 4. The final else covers 135 to 180 and 315 to 360.
        float angle = wheelTransform.localEulerAngles.y;
        int roll = 0;
        // Eight 45-degree sectors, mirrored every 180 degrees, each hold a base value. Near a
        // sector edge a tilted ticker moves the result to the neighbouring value. Example: angle = 190
        // with TiltRight gives 1 instead of 3.
        if ((angle >= 0.0f && angle < 45.0f) || (angle >= 180.0f && angle < 225.0f))
        {
            if (tickerState == TickerState.TiltRight && ((angle >= 0.0f && angle < 20.0f) || (angle >= 180.0f && angle < 200.0f)))
            {
                roll = 1;
            }
            else if (tickerState == TickerState.TiltLeft && ((angle >= 25.0f && angle < 45.0f) || (angle >= 205.0f && angle < 225.0f)))
            {
                roll = 2;
            }
            else
            {
                roll = 3;
            }
        }
        else if ((angle >= 45.0f && angle < 90.0f) || (angle >= 225.0f && angle < 270.0f))
        {
            if (tickerState == TickerState.TiltRight && ((angle >= 45.0f && angle < 65.0f) || (angle >= 225.0f && angle < 245.0f)))
            {
                roll = 3;
            }
            else if (tickerState == TickerState.TiltLeft && ((angle >= 70.0f && angle < 90.0f) || (angle >= 250.0f && angle < 270.0f)))
            {
                roll = 4;
            }
            else
            {
                roll = 2;
            }
        }
        else if ((angle >= 90.0f && angle < 135.0f) || (angle >= 270.0f && angle < 315.0f))
        {
            // For example, angle 300 with TiltLeft gives 1, while with Neutral or a check state it
            // stays 4.
            if (tickerState == TickerState.TiltRight && ((angle >= 90.0f && angle < 110.0f) || (angle >= 270.0f && angle < 290.0f)))
            {
                roll = 2;
            }
            else if (tickerState == TickerState.TiltLeft && ((angle >= 115.0f && angle < 135.0f) || (angle >= 295.0f && angle < 315.0f)))
            {
                roll = 1;
            }
            else
            {
                roll = 4;
            }
        }
        else
        {
            if (tickerState == TickerState.TiltRight && ((angle >= 135.0f && angle < 155.0f) || (angle >= 315.0f && angle < 335.0f)))
            {
                roll = 4;
            }
            else if (tickerState == TickerState.TiltLeft && ((angle >= 160.0f && angle < 180.0f) || (angle >= 340.0f && angle < 360.0f)))
            {
                roll = 3;
            }
            else
            {
                roll = 1;
            }
        }

        Singleton<GameContext>.Instance.Set("diceRoll", roll);
    }

    /// <summary>
    /// True only during the kDisplayTime window after the wheel stops, by which point diceRoll is
    /// already set.
    /// </summary>
    public bool HasStopped()
    {
        return state == State.Stopped;
    }

    /// <summary>
    /// True once the exit clip and zoom-out have finished. The spinner then stays in Done.
    /// </summary>
    public bool IsDone()
    {
        return state == State.Done;
    }
}

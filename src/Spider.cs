/*
 * Runs one spider that hangs from initialPosition and is lowered along its local down axis by lerp
 * times 2.3 units. After Setup and Activate(true), it waits a random delay, drops fast to a random
 * start depth, then creeps down at the setting's speed. Hits during the creep pull it back up, and
 * reaching full depth fires the attack callback and picks a fresh start depth. Losing all health
 * sends it back to the top to wait again. Inactive spiders only follow SetDrop, and Taunt makes
 * them bob between 0.65 and 0.8.
 */
using UnityEngine;
using System.Collections.Generic;

public class Spider : MonoBehaviour
{
    enum Anims
    {
        Idle,

        HitReaction
    }

    enum State
    {
        Inactive,

        Spawn,
        Drop,
        Attack,
        Retreat,

        Wait,
        Taunt
    }

    public Animation myAnimation;
    public Collider myCollider;

    public Transform myTransform;

    /// <summary>
    /// Full depth in units: lerp 1 places the spider 2.3 below initialPosition, and lerp 0.5 places
    /// it 1.15 below.
    /// </summary>
    readonly float kMaxDrop = 2.3f;

    GameObject hitEffect;

    SpiderMiniGame.Setting gameSetting;
    /// <summary>
    /// Clip names in the Animation component's iteration order. The Anims values index into this
    /// list, so Idle has to be the first clip and HitReaction the second.
    /// </summary>
    List<string> animations;

    State state;
    Vector3 initialPosition;

    /// <summary>
    /// Target depth as a fraction of kMaxDrop. Each state moves lerp, the depth actually shown,
    /// toward it.
    /// </summary>
    float drop;
    float lerp;

    float waitTimer;

    int health;

    System.Action onHitCallback;

    AudioObject sfxClimbing, warningSound;

    void Awake()
    {
        myAnimation = GetComponentInChildren<Animation>();
        myCollider = GetComponentInChildren<Collider>();

        myTransform = transform;

        initialPosition = myTransform.position;

        animations = new List<string>();
        foreach (AnimationState clip in myAnimation)
        {
            animations.Add(clip.name);
        }

        // A random start point in the idle clip keeps several spiders from animating in step.
        myAnimation["spider_idle"].normalizedTime = Random.value;

        state = State.Inactive;
    }

    void OnDestroy()
    {
        if (MonoSingleton<VFXManager>.DoesInstanceExist())
        {
            MonoSingleton<VFXManager>.Instance.DestroyEffect(hitEffect);
        }
        if (sfxClimbing != null)
        {
            sfxClimbing.Stop();
        }
        if (warningSound != null)
        {
            warningSound.Stop();
        }
    }

    void Update()
    {
        switch (state)
        {
            case State.Inactive:
            {
                UpdateInactive();

                break;
            }
            case State.Spawn:
            {
                UpdateSpawn();

                break;
            }
            case State.Drop:
            {
                UpdateDrop();

                break;
            }
            case State.Attack:
            {
                UpdateAttack();

                break;
            }
            case State.Retreat:
            {
                UpdateRetreat();

                break;
            }
            case State.Wait:
            {
                UpdateWait();

                break;
            }
            case State.Taunt:
            {
                UpdateTaunt();

                break;
            }
        }
    }

    void UpdateInactive()
    {
        // While inactive, the spider only eases toward the depth given by SetDrop.
        lerp = Mathf.Lerp(lerp, drop, Time.deltaTime * 10.0f);
        myTransform.position = initialPosition - (myTransform.up * lerp * kMaxDrop);
    }

    void UpdateSpawn()
    {
        lerp = Mathf.Lerp(lerp, drop, Time.deltaTime * 5.0f);
        myTransform.position = initialPosition - (myTransform.up * lerp * kMaxDrop);

        if (!AudioController.IsPlaying("fx_spider_downfast_loop"))
        {
            sfxClimbing = AudioController.Play("fx_spider_downfast_loop");
        }

        // Within 0.005 of the target depth, the fast descent ends and the slow creep starts.
        if (Mathf.Abs(lerp - drop) < 0.005f)
        {
            state = State.Drop;
        }
    }

    void UpdateDrop()
    {
        if (!AudioController.IsPlaying("fx_spider_downslow_loop"))
        {
            sfxClimbing = AudioController.Play("fx_spider_downslow_loop");
        }

        // drop keeps growing while the spider creeps, so it reaches full depth unless hits pull
        // drop back faster than dropSpeed adds to it.
        drop += Time.deltaTime * gameSetting.dropSpeed;
        // After a hit, drop is below lerp, so the spider rises at a steady 2 per second: a 0.2 gap
        // closes in 0.1 s. Descent instead uses a smoothed approach.
        if (lerp > drop)
        {
            lerp -= Time.deltaTime * 2.0f;
        }
        else
        {
            lerp = Mathf.Lerp(lerp, drop, Time.deltaTime);
        }

        // The warning plays once per dive because warningSound is set here and cleared only on
        // attack. While it is set, the first test fails and the else branch checks for full depth.
        if (lerp > 0.8f && warningSound == null)
        {
            warningSound = AudioController.Play("fx_spider_warning");
            MonoSingleton<ScreenFx>.Instance.ShowPingPongFade(new Color(0.2f, 0.2f, 0.5f));
        }
        else if (lerp >= 1.0f)
        {
            warningSound = null;
            state = State.Attack;
        }

        myTransform.position = initialPosition - (myTransform.up * lerp * kMaxDrop);
    }

    /// <summary>
    /// Lasts a single frame: it signals the hit, picks a new start depth and returns to Spawn,
    /// which eases lerp from full depth toward that depth.
    /// </summary>
    void UpdateAttack()
    {
        AudioController.Play("fx_spider_attack");

        MonoSingleton<ScreenFx>.Instance.ShowCornerFlash(Color.red, 0.2f);

        if (onHitCallback != null)
        {
            onHitCallback();
        }

        drop = Random.Range(gameSetting.spawnZoneMin, gameSetting.spawnZoneMax);

        state = State.Spawn;
    }

    void UpdateRetreat()
    {
        // Eases back to the top. Below 0.01 it snaps to 0 and waits a random delay before
        // respawning.
        lerp = Mathf.Lerp(lerp, 0.0f, Time.deltaTime * 10.0f);
        if (lerp < 0.01f)
        {
            lerp = 0.0f;

            waitTimer = Random.Range(gameSetting.spawnDelayMin, gameSetting.spawnDelayMax);
            state = State.Wait;
        }
        myTransform.position = initialPosition - (myTransform.up * lerp * kMaxDrop);
    }

    void UpdateWait()
    {
        waitTimer -= Time.deltaTime;
        if (waitTimer <= 0.0f)
        {
            waitTimer = 0.0f;

            // Health is restored only here and in Setup, so a spider that retreated respawns with
            // full spiderHP.
            health = gameSetting.spiderHP;
            drop = Random.Range(gameSetting.spawnZoneMin, gameSetting.spawnZoneMax);

            state = State.Spawn;
        }
    }

    void UpdateTaunt()
    {
        // Moves lerp toward drop at 0.3 per second and flips drop between 0.8 and 0.65 at each
        // end. Going from 0.8 up to 0.65 takes 0.5 s.
        if (lerp < drop)
        {
            lerp += Time.deltaTime * 0.3f;
            if (lerp >= drop)
            {
                drop = 0.65f;
            }
        }
        else
        {
            lerp -= Time.deltaTime * 0.3f;
            if (lerp <= drop)
            {
                drop = 0.8f;
            }
        }
        myTransform.position = initialPosition - (myTransform.up * lerp * kMaxDrop);
    }

    public void SetSpawnPosition(Vector3 position)
    {
        initialPosition = position;
    }

    /// <summary>
    /// Must run before Activate(true) and before any state that reads gameSetting.
    /// </summary>
    public void Setup(SpiderMiniGame.Setting setting, System.Action onHit)
    {
        gameSetting= setting;
        health = gameSetting.spiderHP;
        onHitCallback = onHit;
    }

    public void Activate(bool on)
    {
        if (on)
        {
            waitTimer = Random.Range(gameSetting.spawnDelayMin, gameSetting.spawnDelayMax);
            state = State.Wait;
        }
        else
        {
            state = State.Inactive;
        }
    }

    /// <summary>
    /// Ignored unless the spider is inactive.
    /// </summary>
    public void SetDrop(float drop)
    {
        if (state == State.Inactive)
        {
            this.drop = drop;
            return;
        }
    }

    //reduce health
    public void Hit()
    {
        // Only hits during the slow creep cost health.
        if (state == State.Drop)
        {
            --health;

            if (health <= 0)
            {
                if (!AudioController.IsPlaying("fx_spider_up_loop"))
                {
                    sfxClimbing = AudioController.Play("fx_spider_up_loop");
                }

                state = State.Retreat;
            }
            else
            {
                // Pulls the target up by retractDist but never past the top: drop 0.3 with
                // retractDist 0.5 becomes 0.
                drop = Mathf.Max(drop - gameSetting.retractDist, 0.0f);

                AudioController.Play("fx_spider_hit");
                
                // The previous hit effect is destroyed before the stored reference is replaced by
                // a new one.
                MonoSingleton<VFXManager>.Instance.DestroyEffect(hitEffect);
                hitEffect = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Spider_Hit", myTransform.position, Quaternion.identity);

                // The hit reaction cuts in at once, and idle is queued to follow when it finishes.
                myAnimation.CrossFadeQueued(animations[(int)Anims.HitReaction], 0.3f, QueueMode.PlayNow);
                myAnimation.CrossFadeQueued(animations[(int)Anims.Idle], 0.3f, QueueMode.CompleteOthers);
            }
        }
        // An inactive spider plays the hit reaction with no health change.
        if (state == State.Inactive)
        {
            MonoSingleton<VFXManager>.Instance.DestroyEffect(hitEffect);
            hitEffect = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Spider_Hit", myTransform.position, Quaternion.identity);

            myAnimation.CrossFadeQueued(animations[(int)Anims.HitReaction], 0.3f, QueueMode.PlayNow);
            myAnimation.CrossFadeQueued(animations[(int)Anims.Idle], 0.3f, QueueMode.CompleteOthers);
        }
    }

    public void Taunt()
    {
        drop = 0.8f;
        state = State.Taunt;

        if (!AudioController.IsPlaying("fx_spider_downfast_loop"))
        {
            AudioController.Play("fx_spider_downfast_loop");
        }

        myAnimation.CrossFadeQueued(animations[(int)Anims.Idle], 0.3f, QueueMode.CompleteOthers);
    }

    /// <summary>
    /// True only during the slow creep, the one state in which Hit lowers health.
    /// </summary>
    public bool IsActive()
    {
        return state == State.Drop;
    }
}

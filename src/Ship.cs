/*
 * Moves a ship on the UI 3D layer toward a target set by Steer, easing there each frame and yawing
 * by how far its z is from the target's. OnHit knocks it one unit along -x and starts a stun timer
 * that adds a fading roll wobble. After LoseControl it drifts along -x and spins once the wobble
 * ends. Awake parents a wake effect to the ship, and OnDestroy hands that effect back to
 * VFXManager.
 */
using UnityEngine;

public class Ship : MonoBehaviour
{
    enum State
    {
        Steering,

        OutOfControl
    }

    public Animation myAnimation;
    public Animator myAnimator;
    public BoxCollider myCollider;

    public Transform myTransform;

    GameObject vfxObject;

    /// <summary>
    /// Starts as Steering. LoseControl is the only shown way into OutOfControl, and nothing here
    /// switches back.
    /// </summary>
    State state;

    Vector3 destination;
    
    /// <summary>
    /// Stun counter that OnHit sets to 2 and that drains at twice real time, so one hit wobbles for
    /// one second.
    /// </summary>
    float stunTimer;

    readonly float kScale = 5.0f;

    void Awake()
    {
        myAnimation = gameObject.GetComponentInChildren<Animation>();
        myAnimation.Play("ship_idle_whalin");

        myAnimator = gameObject.GetComponentInChildren<Animator>();
        myAnimator.SetBool("Whalin", true);

        myCollider = gameObject.AddComponent<BoxCollider>();
        myCollider.isTrigger = true;
        myCollider.size = new Vector3(0.1f, 0.2f, 0.25f);

        myTransform = transform;

        state = State.Steering;

        Helper.ChangeLayer(gameObject, "UI 3D");

        vfxObject = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Ship_Wake_Chase", myTransform.position, myTransform.rotation);
        vfxObject.transform.parent = myTransform;

        myTransform.localScale = new Vector3(kScale, kScale, kScale);
    }

    void Update()
    {
        switch (state)
        {
            case State.Steering:
            {
                UpdateSteering();

                break;
            }
            case State.OutOfControl:
            {
                UpdateOutOfControl();

                break;
            }
        }
    }

    void OnDestroy()
    {
        // Detached first so the effect is not destroyed along with the ship's hierarchy and its
        // removal is left to VFXManager.
        vfxObject.transform.parent = null;
        if (MonoSingleton<VFXManager>.DoesInstanceExist())
        {
            MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
        }
    }

    void UpdateSteering()
    {
        stunTimer -= Time.deltaTime * 2.0f;
        if (stunTimer <= 0.0f)
        {
            stunTimer = 0.0f;
        }

        // Roll wobble in degrees that shrinks with the timer. At stunTimer 1.125 the sine is 1 and
        // the offset is about 8.4 degrees; at 0 the offset is 0.
        float offset = 7.5f * stunTimer * Mathf.Sin(stunTimer * Mathf.PI * 4.0f);

        Quaternion stunRotation = Quaternion.AngleAxis(offset, Vector3.forward);

        //do visual rotation
        float angle = 90.0f + (myTransform.position.z - destination.z) * 10.0f;
        // Yaw is 90 degrees when the ship is level with the target's z and turns 10 degrees per
        // unit of difference. For example, 0.5 units past the target gives 95.
        Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.up);

        // Frame-rate based ease: with deltaTime 0.02 it closes 3% of the remaining gap each frame,
        // so the ship slows as it nears the target.
        myTransform.position = Vector3.Lerp(myTransform.position, destination, Time.deltaTime * 1.5f);
        myTransform.rotation = stunRotation * rotation;
    }

    void UpdateOutOfControl()
    {
        myTransform.position -= Vector3.right * Time.deltaTime;

        if (stunTimer > 0.0f)
        {
            stunTimer -= Time.deltaTime * 2.0f;
            if (stunTimer <= 0.0f)
            {
                stunTimer = 0.0f;
            }

            float offset = 7.5f * stunTimer * Mathf.Sin(stunTimer * Mathf.PI * 4.0f);

            Quaternion stunRotation = Quaternion.AngleAxis(offset, Vector3.forward);
            myTransform.rotation = stunRotation * Quaternion.AngleAxis(90.0f, Vector3.up);
        }
        else
        {
            // Once the wobble has ended, the ship turns continuously about the world up axis.
            myTransform.RotateAround(Vector3.up, Time.deltaTime * 1.5f);
        }
    }

    public void Steer(Vector3 target)
    {
        destination = target;
    }

    public void LoseControl()
    {
        state = State.OutOfControl;
    }

    public void OnHit()
    {
        myTransform.position -= Vector3.right;
        stunTimer = 2.0f;
    }
}

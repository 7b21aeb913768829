/*
 * Drives colored corner overlays for hit flashes and attack warnings through a small mode state
 * machine run in Update. Show methods activate the object, set timing, color and scale targets,
 * and pick a mode. Update advances the timer and applies alpha and scale each frame until the
 * effect length passes, then switches to Hidden, which deactivates the object on the following
 * frame. Hide starts a short fade from the current look. Only AttackFadeOut, AttackWarning,
 * FadeOutNow and Hidden have Update handling.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScreenFx : MonoSingleton<ScreenFx>
{
    public List<UISprite> gradedCorners;
    public TweenScale attackWarningDriver;

    public enum EffectMode
    {
        Flash,
        FadeIn,
        AttackFadeOut,
        AttackWarning,
        Hidden,
        FadeOutNow
    }

    private ScreenFx.EffectMode mode = ScreenFx.EffectMode.Hidden;
    private float timer;

    private float effectLength;
    private float fromAlpha;
    private float toAlpha;
    private float pingPongAlpha;
    private float fromScale;
    private float toScale;

    private Color fromColor;
    private Color toColor;

    private List<UIAnchor> gradedCornerAnchors = new List<UIAnchor>();

    private void Awake()
    {
        MonoSingleton<ScreenFx>.DoesInstanceExist();
        NGUITools.SetActive(this.gameObject, false);
    }

    private void Start()
    {
        // Caches each corner's UIAnchor in the same order as gradedCorners, so SetScale can
        // refresh them.
        foreach (var uiSprite in gradedCorners)
        {
            gradedCornerAnchors.Add(uiSprite.GetComponent<UIAnchor>());
        }
    }

    private void Update()
    {
        switch (this.mode)
        {
            case ScreenFx.EffectMode.AttackFadeOut:
                // The timer stops rising once it passes effectLength. The frame that sees this
                // switches to Hidden but still applies one last fade and scale.
                if (this.timer <= this.effectLength)
                {
                    this.timer += Time.deltaTime;
                }
                else
                {
                    this.mode = ScreenFx.EffectMode.Hidden;
                }
                this.FadeOutAlpha(true);
                this.ScaleOut();
                break;
            case ScreenFx.EffectMode.AttackWarning:
                if (this.timer <= this.effectLength)
                {
                    this.timer += Time.deltaTime;
                }
                else
                {
                    this.attackWarningDriver.enabled = false;
                    this.mode = ScreenFx.EffectMode.Hidden;
                }
                this.PingPongFade();
                break;
            case ScreenFx.EffectMode.FadeOutNow:
                if (this.timer <= this.effectLength)
                {
                    this.timer += Time.deltaTime;
                }
                else
                {
                    this.mode = ScreenFx.EffectMode.Hidden;
                }
                this.FadeOutAlpha(true);
                this.ScaleOut();
                break;
            case ScreenFx.EffectMode.Hidden:
                NGUITools.SetActive(this.gameObject, false);
                break;
        }
    }

    public void ShowFullscreenFlash(Color FlashColor)
    {
    }

    public void ShowCornerFlash(Color FlashColor, float duration)
    {
        NGUITools.SetActive(this.gameObject, true);
        this.effectLength = duration;
        this.timer = 0;
        // Scale runs from 0.5 to -0.5 and alpha from 0.5 to 0; the sprites hold alpha 1 only until
        // the first Update replaces it with the lerped value.
        this.fromScale = 0.5f;
        this.toScale = -0.5f;
        this.fromAlpha = 0.5f;
        this.toAlpha = 0f;
        foreach (var uiSprite in gradedCorners)
        {
            uiSprite.color = FlashColor;
            uiSprite.alpha = 1;
        }
        SetScale(0.5f);
        this.mode = ScreenFx.EffectMode.AttackFadeOut;
    }

    public void ShowFade(Color FlashColor, float Duration, bool FadeIn)
    {
    }

    public void ShowPingPongFade(Color color)
    {
        // A repeat call during an active warning keeps the running tween and only resets the timer
        // below, which extends the warning by another 0.6 seconds.
        if (this.mode != ScreenFx.EffectMode.AttackWarning)
        {
            NGUITools.SetActive(this.gameObject, true);

            this.effectLength = 0.6f;

            this.attackWarningDriver.enabled = true;
            this.attackWarningDriver.Reset();

            foreach (var uiSprite in gradedCorners)
            {
                uiSprite.color = color;
            }

            this.SetScale(0.25f);

            this.mode = ScreenFx.EffectMode.AttackWarning;
        }
        this.timer = 0f;
    }

    public void ShowGrowFade(Color FlashColor, float Duration)
    {
    }

    private void PingPongFade()
    {
        foreach (var uiSprite in gradedCorners)
        {
            // The warning TweenScale serves as a driver: its scale x becomes the corner alpha and
            // its scale y the overall scale.
            uiSprite.alpha = attackWarningDriver.scale.x;            
        }
        SetScale(attackWarningDriver.scale.y);
    }

    private void FadeOutAlpha(bool forward)
    {
        float alpha = 0f;
        if (forward)
        {
            // The lerp factor is the raw elapsed time, which Mathf.Lerp clamps to 0..1. Example:
            // 0.25 seconds into a corner flash, alpha is 0.375 and ScaleOut gives a scale of 0.25.
            alpha = Mathf.Lerp(this.fromAlpha, this.toAlpha, this.timer);
        }
        else
        {
            alpha = Mathf.Lerp(this.toAlpha, this.fromAlpha, this.timer);
        }
        foreach (var uiSprite in gradedCorners)
        {
            uiSprite.alpha = alpha;
        }
    }

    private void ScaleOut()
    {
        float scale = Mathf.Lerp(this.fromScale, this.toScale, this.timer);
        SetScale(scale);
    }

    private void SetScale(float scale)
    {
        this.gameObject.transform.localScale = new Vector3(scale, scale, 1);
        foreach (var uiAnchor in gradedCornerAnchors)
        {
            // Asks each anchor to run its Update now, so the corners re-anchor to the new scale in
            // the same frame.
            uiAnchor.SendMessage("Update");
        }
    }

    public void Hide()
    {
        if (this.mode != ScreenFx.EffectMode.Hidden)
        {
            // toAlpha and toScale are not set here, so the fade heads toward the values from the
            // last ShowCornerFlash, or toward zero if none ran.
            this.effectLength = 0.3f;
            this.timer = 0;
            // The fade starts from the corners as they are now.
            this.fromAlpha = this.gradedCorners[0].alpha;
            this.fromScale = this.transform.localScale.x;
            this.attackWarningDriver.enabled = false;
            this.mode = ScreenFx.EffectMode.FadeOutNow;
        }
    }
}

/*
 * One treasure chest icon whose sprite is shown or hidden every frame from the public visible
 * flag, so callers only set the flag. ShowTreasure restarts and plays the give-treasure animation
 * and marks the chest visible. HideTreasure spawns a smoke HUD effect at the chest's position and
 * marks it hidden.
 */
using UnityEngine;

public class UITreasureChest : MonoSingleton<UITreasureChest> {
    
    public bool visible = false;

    public UISprite treasureChest = null;
    public Animation treasureAnimations = null;

    GameObject HideTreasureFx = null;
    GameObject ShowTreasureFx = null;

	void Start () 
    {

	}
	
	// Update is called once per frame
	void Update ()
    {
        // Applied every frame, so a change to visible shows on the next Update even when the flag
        // is set directly.
        treasureChest.enabled = visible;
	}

    public void ShowTreasure()
    {
        treasureAnimations.Rewind("UITreasureChest_GiveTreasure");
        treasureAnimations.Play("UITreasureChest_GiveTreasure");
        visible = true;
    }

    public void HideTreasure()
    {
        DoHideTreasureFX();
        visible = false;
    }

    private void DoShowTreasureFX()
    {
        ShowTreasureFx = VFXManager.Instance.CreateHUDEffect("Star_Treasure_Burst", gameObject.transform.position, gameObject.transform.rotation);
    }

    private void DoHideTreasureFX()
    {
        HideTreasureFx = VFXManager.Instance.CreateHUDEffect("Smoke", gameObject.transform.position, gameObject.transform.rotation);
    }

    private void ClearAllTreasureFx()
    {
        if (ShowTreasureFx != null)
            VFXManager.Instance.DestroyEffect(ShowTreasureFx);

        if (HideTreasureFx != null)
            VFXManager.Instance.DestroyEffect(HideTreasureFx);
    }
}

/*
 * Keeps one light object from settings active at a time, chosen by State. Awake switches them all
 * off and lights Default. EnableLight turns off the current one before turning on the requested
 * one.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class LightManager : MonoSingleton<LightManager>
{
    [System.Serializable]
    public class LightSetting
    {
        public State state;
        public GameObject lightObject;
    }

    public enum State
    {
        Default,
        SpinnerMiniGame,
        CardMiniGame,
        SwordDuelMiniGame,
        CannonDuelMiniGame,
        BatMiniGame,
        KrakenMiniGame,
        SpiderMiniGame,
        WhaleMiniGame,
        PirateKingMiniGame,
    }

    /// <summary>
    /// The list is indexed by (int)State, not by each entry's state field. Entries must therefore
    /// follow enum order and cover every state passed to EnableLight.
    /// </summary>
    public List<LightSetting> settings;

    private State currentState;

    void Awake()
    {
        foreach (LightSetting setting in settings)
        {
            setting.lightObject.SetActive(false);
        }

        currentState = State.Default;
        settings[(int)currentState].lightObject.SetActive(true);
    }

    public void EnableLight(State state)
    {
        settings[(int)currentState].lightObject.SetActive(false);
        currentState = state;
        settings[(int)currentState].lightObject.SetActive(true);
    }
}

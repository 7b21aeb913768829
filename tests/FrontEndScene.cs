using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The FrontEnd scene as it holds its objects: the screens in FrontEndState order under the
/// FrontEndManager, their buttons and labels, the Confirmation dialog with DialogLoad, the camera,
/// input and string tables; loaded by LaunchGame with the FrontEndAudio scene after it.
/// </summary>
public class FrontEndScene
{
    public FrontEndManager Manager;
    public SplashScreen Splash;
    public MainMenu Menu;
    public ResumeGame Resume;
    public Settings Settings;
    public HelpFE Help;
    public CreditsFE Credits;
    public NumberOfPlayers Players;
    public CharacterSelect Characters;
    public Confirmation Dialog;

    public static FrontEndScene Boot()
    {
        var scene = new FrontEndScene();
        Engine.Scenes["FrontEnd"] = scene.Build;
        Engine.Scenes["FrontEndAudio"] = () => BootTests.AudioScene();
        new GameObject("Boot").AddComponent<LaunchGame>();
        Engine.RunUntil(() => !GameStateManager.Instance.Loading, 5f);
        return scene;
    }

    /// <summary>Boots, then lets the splash run out.</summary>
    public static FrontEndScene AtMainMenu()
    {
        FrontEndScene scene = Boot();
        Engine.RunUntil(() => scene.Menu.gameObject.activeSelf, 6f);
        return scene;
    }

    void Build()
    {
        Scene.Make<Camera>(null, c =>
        {
            c.transform.position = new Vector3(0, 0, -5);
            c.gameObject.AddComponent<HUDCamera>();
        });
        Scene.Make<InputManager>();
        Scene.Make<StringTableManager>(null, s => s.stringTables = new List<string>());

        Manager = Scene.Make<FrontEndManager>();
        GameObject root = Manager.gameObject;
        Splash = Scene.Make<SplashScreen>(root, s =>
        {
            s.slantLogo.AddComponent<UISprite>();
            TweenAlpha fade = s.slantLogo.AddComponent<TweenAlpha>();
            fade.enabled = false;
            fade.to = 0f;
        });
        Menu = Scene.Make<MainMenu>(root);
        Resume = Scene.Make<ResumeGame>(root);
        Settings = Scene.Make<Settings>(root);
        Help = Scene.Make<HelpFE>(root);
        Credits = Scene.Make<CreditsFE>(root);
        Players = Scene.Make<NumberOfPlayers>(root, p =>
        {
            p.numButtons.RemoveAt(4);
            for (int i = 0; i < 4; i++) p.numButtons[i].name = "Button_" + (i + 1); // the count from the eighth character
        });
        Characters = Scene.Make<CharacterSelect>(root, c =>
        {
            for (int i = 0; i < 5; i++) c.selectablePlayers[i] = Card(i);
        });
        Manager.frontEndScreens = new List<GameObject> { Splash.gameObject, Menu.gameObject, Resume.gameObject,
            Settings.gameObject, Help.gameObject, Credits.gameObject, Players.gameObject, Characters.gameObject };

        Dialog = Scene.Make<Confirmation>(null, d => d.gameObject.AddComponent<DialogLoad>());
    }

    /// <summary>A placeholder for a pirate card prefab: the spin clip, a collider to touch, a renderer.</summary>
    static GameObject Card(int pirate)
    {
        GameObject card = Engine.Prefab("Card" + pirate);
        card.AddComponent<Animation>().AddClip(new AnimationClip { length = 1f }, "player_select_card_spin_ease");
        card.AddComponent<BoxCollider>();
        card.AddComponent<MeshRenderer>();
        return card;
    }
}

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

    static GameObject Button(Component owner, string name) { return World.Add<UIButton>(name, owner.gameObject).gameObject; }

    static T Widget<T>(Component owner, string name) where T : Component { return World.Add<T>(name, owner.gameObject); }

    void Build()
    {
        var camera = new GameObject("Camera");
        camera.transform.position = new Vector3(0, 0, -5);
        camera.AddComponent<Camera>();
        camera.AddComponent<HUDCamera>();
        World.Add<InputManager>("Input");
        World.Add<StringTableManager>("StringTables").stringTables = new List<string>();

        Manager = World.Add<FrontEndManager>("FrontEndManager");
        GameObject root = Manager.gameObject;

        Splash = World.Add<SplashScreen>("Splash", root);
        TweenAlpha fade = Widget<UISprite>(Splash, "SlantLogo").gameObject.AddComponent<TweenAlpha>();
        fade.enabled = false;
        fade.to = 0f;
        Splash.slantLogo = fade.gameObject;
        Splash.nextButton = Button(Splash, "Next");

        Menu = World.Add<MainMenu>("MainMenu", root);
        Menu.playButton = Button(Menu, "Play");
        Menu.settingsButton = Button(Menu, "Settings");
        Menu.socialButton = Button(Menu, "Social");
        Menu.trailerButton = Button(Menu, "Trailer");
        Menu.fadeIn = Widget<UISlicedSprite>(Menu, "FadeIn");

        Resume = World.Add<ResumeGame>("ResumeGame", root);
        Resume.saveGameFoundLabel = Widget<UILabel>(Resume, "Found");
        Resume.doYouWishToResumeGameLabel = Widget<UILabel>(Resume, "Question");
        Resume.resumeButton = Widget<UIButton>(Resume, "Resume");
        Resume.newGameButton = Widget<UIButton>(Resume, "NewGame");

        Settings = World.Add<Settings>("Settings", root);
        Settings.SettingLabel = Widget<UILabel>(Settings, "Title");
        Settings.MusicLabel = Widget<UILabel>(Settings, "MusicLabel");
        Settings.SoundLabel = Widget<UILabel>(Settings, "SoundLabel");
        Settings.RulesLabel = Widget<UILabel>(Settings, "RulesLabel");
        Settings.CreditsLabel = Widget<UILabel>(Settings, "CreditsLabel");
        Settings.MusicOn = Widget<UISprite>(Settings, "MusicOn");
        Settings.MusicOff = Widget<UISprite>(Settings, "MusicOff");
        Settings.SoundOn = Widget<UISprite>(Settings, "SoundOn");
        Settings.SoundOff = Widget<UISprite>(Settings, "SoundOff");
        Settings.MusicToggleButton = Button(Settings, "Music");
        Settings.SoundToggleButton = Button(Settings, "Sound");
        Settings.RulesButton = Button(Settings, "Rules");
        Settings.CreditsButton = Button(Settings, "Credits");
        Settings.BackButton = Button(Settings, "Back");

        Help = World.Add<HelpFE>("Rules", root);
        Help.BackButton = Widget<UIButton>(Help, "Back");

        Credits = World.Add<CreditsFE>("Credits", root);
        Credits.backButton = Button(Credits, "Back");
        Credits.scrollBar = Widget<UIScrollBar>(Credits, "ScrollBar");

        Players = World.Add<NumberOfPlayers>("NumberOfPlayers", root);
        Players.NumPlayersLabel = Widget<UILabel>(Players, "Label");
        Players.numButtons = new List<UIButton>();
        for (int i = 1; i <= 4; i++) Players.numButtons.Add(Widget<UIButton>(Players, "Button_" + i));
        Players.backButton = Widget<UIButton>(Players, "Back");

        Characters = World.Add<CharacterSelect>("CharacterSelection", root);
        Characters.backButton = Button(Characters, "Back");
        Characters.feCamera = camera.GetComponent<Camera>();
        Characters.centerCollider = Widget<BoxCollider>(Characters, "Center");
        Characters.playerLabel = Widget<UILabel>(Characters, "PlayerLabel");
        Characters.pickYourPirateLabel = Widget<UILabel>(Characters, "PickLabel");
        for (int i = 0; i < 5; i++) Characters.selectablePlayers.Add(Card(i));

        Manager.frontEndScreens = new List<GameObject> { Splash.gameObject, Menu.gameObject, Resume.gameObject,
            Settings.gameObject, Help.gameObject, Credits.gameObject, Players.gameObject, Characters.gameObject };

        Dialog = World.Add<Confirmation>("Confirmation");
        Dialog.DialogTextLabel = Widget<UILabel>(Dialog, "Text");
        Dialog.ConfirmationTextLabel = Widget<UILabel>(Dialog, "OkText");
        Dialog.ConfirmationButton = Widget<UIButton>(Dialog, "Ok");
        Dialog.CancelButton = Widget<UIButton>(Dialog, "Cancel");
        Dialog.ConfirmationBox = Widget<UISlicedSprite>(Dialog, "Box");
        Dialog.gameObject.AddComponent<DialogLoad>();
    }

    /// <summary>A placeholder for a pirate card prefab: the spin clip, a collider to touch, a renderer.</summary>
    static GameObject Card(int pirate)
    {
        var card = new GameObject("Card" + pirate);
        card.AddComponent<Animation>().AddClip(new AnimationClip { length = 1f }, "player_select_card_spin_ease");
        card.AddComponent<BoxCollider>();
        card.AddComponent<MeshRenderer>();
        return card;
    }
}

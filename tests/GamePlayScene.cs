/*
 * Registers builders for the GamePlay, GamePlayAudio and HUD scenes with the Engine, and loads
 * them by moving the game state from FrontEnd to GamePlay. Props maps names to prefab factories.
 * Register refills it with the defaults, tests may replace entries before Start, and BuildGamePlay
 * calls every factory once to hand PropManager its props. BuildGamePlay makes GameSettings, the
 * managers and the globe. BuildHUD makes the HUD cameras and every panel, cutting list fields down
 * to the counts the tests expect. Start writes the player count, avatar ids and save flag into
 * GameContext, as the character select does, before changing to GamePlay.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// The GamePlay, GamePlayAudio and HUD scenes as the game loads them after the front end: the
/// managers, the globe, the HUD panels, GameSettings with five characters, and blank prefabs under
/// the names the game asks for. Tests add or change props through Props before Start.
/// </summary>
public static class GamePlayScene
{
    /// <summary>
    /// The hideout cell of each player, indexed by player and given to
    /// GameSettings.HideoutLocations; players start on these cells.
    /// </summary>
    public static readonly int[] Hideouts = { 150, 4, 30, 14 };

    /// <summary>Prop prefabs by name; a test may replace one before the scene loads.</summary>
    public static readonly System.Collections.Generic.Dictionary<string, Func<GameObject>> Props =
        new System.Collections.Generic.Dictionary<string, Func<GameObject>>();

    /// <summary>
    /// A clip with only a length, enough for code that waits on animation timing.
    /// </summary>
    static AnimationClip Clip(float length) { return new AnimationClip { length = length }; }

    /// <summary>
    /// A prefab with a "model" child holding a MeshRenderer, so code that looks for a renderer
    /// under the prop finds one.
    /// </summary>
    static GameObject Blank(string name, string tag = "Untagged")
    {
        GameObject p = Engine.Prefab(name);
        p.tag = tag;
        World.Child(p, "model").AddComponent<MeshRenderer>();
        return p;
    }

    /// <summary>A child holding the component, its fields filled.</summary>
    public static T Named<T>(GameObject parent, string name) where T : Component
    {
        T c = World.Child(parent, name).AddComponent<T>();
        Scene.Fill(c, c.gameObject);
        return c;
    }

    /// <summary>
    /// One panel per avatar: a "Bust" holding a TweenScale with a "WinningStar" sprite under it,
    /// and chests "Chest 1" to "Chest 4".
    /// </summary>
    static GameObject InfoPanel(int avatar)
    {
        GameObject p = Engine.Prefab("InfoPanel" + avatar);
        p.AddComponent<UIPanelAlpha>();
        Named<UISprite>(Named<TweenScale>(p, "Bust").gameObject, "WinningStar");
        for (int i = 1; i <= 4; i++) Named<UITreasureChest>(p, "Chest " + i);
        return p;
    }

    /// <summary>A character card: a frame holding the face, with its renderer and the collider a touch hits.</summary>
    static System.Collections.Generic.List<GameObject> Cards()
    {
        // Five cards, one per character. Each returns the prefab root, since the face sits two
        // levels under it, in frame.
        return Enumerable.Range(0, 5).Select(i =>
        {
            GameObject face = World.Child(World.Child(Engine.Prefab("Card" + i), "frame"), "face");
            face.AddComponent<MeshRenderer>();
            face.AddComponent<BoxCollider>();
            return face.transform.root.gameObject;
        }).ToList();
    }

    /// <summary>Treasure rows "Treasure 1".."Treasure 4" under each parent.</summary>
    static void Rows(System.Collections.Generic.List<GameObject> parents)
    {
        foreach (GameObject p in parents)
            for (int i = 1; i <= 4; i++) World.Child(p, "Treasure " + i).AddComponent<UISprite>();
    }

    static void DefaultProps()
    {
        // Props is static and outlives each run, so clearing it first drops any entry a test
        // replaced for an earlier scene.
        Props.Clear();
        foreach (string name in new[] { "DarkPlane", "DuelIcon", "CavePlane", "SeaPlane", "StormPlane", "JunglePlane", "BeachPlane",
                                        "ShipRailing", "Ship", "Helm", "SwipeIndicator", "Check", "Cross", "CannonBallCatcher" })
        {
            string n = name;
            Props[n] = () => Blank(n);
        }
        // The only default prop with a tag, "CardIcon".
        Props["CardIcon"] = () => Blank("CardIcon", "CardIcon");
        // The three cards are dealt at one point; each prefab holds its card apart, left, centre or right.
        string[] cards = { "CardLeft", "CardCenter", "CardRight" };
        foreach (string name in cards)
        {
            string n = name;
            Props[n] = () => Scene.Prefab<Card>(n, c =>
            {
                BoxCollider box = c.gameObject.AddComponent<BoxCollider>();
                // The collider's centre is 0.7 × (index − 1) along x: CardLeft at −0.7, CardCenter
                // at 0, CardRight at 0.7.
                box.center = new Vector3(0.7f * (Array.IndexOf(cards, n) - 1), 0, 0);
                box.size = new Vector3(0.5f, 0.7f, 0.1f);
                c.gameObject.AddComponent<MeshRenderer>();
                Animation a = c.gameObject.AddComponent<Animation>();
                // One 0.3-second clip per Card.State, named after the state, except Inactive.
                foreach (Card.State state in Enum.GetValues(typeof(Card.State)))
                    if (state != Card.State.Inactive) a.AddClip(Clip(0.3f), state.ToString());
            });
        }
        Props["Spinner"] = () => Scene.Prefab<Spinner>("Spinner", s =>
        {
            // The wheel turns about its up axis, which faces the HUD camera; the button sits at its hub.
            Transform face = World.Child(s.gameObject, "face").transform;
            face.localRotation = Quaternion.Euler(-90, 0, 0);
            foreach (GameObject part in new[] { s.wheel, s.button, s.ticker })
            {
                // Each part is put under the tilted face with an identity local rotation, so all
                // of them take its −90° turn.
                part.transform.parent = face;
                part.transform.localRotation = Quaternion.identity;
            }
            // The wheel's box is flat in its local x–z plane. The button's box is thicker (0.2
            // against 0.1), so it reaches out past the wheel's surface at the hub.
            s.wheel.AddComponent<BoxCollider>().size = new Vector3(2, 0.1f, 2);
            s.button.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.2f, 0.4f);
            Animation a = s.gameObject.AddComponent<Animation>();
            a.AddClip(Clip(0.5f), "spinner_enter");
            a.AddClip(Clip(0.5f), "spinner_exit");
        });
    }

    /// <summary>Registers the scenes; Start then loads them.</summary>
    public static void Register()
    {
        // Defaults are reset before the builders are registered, so each registration starts with
        // the full prop set.
        DefaultProps();
        Engine.Scenes["GamePlay"] = BuildGamePlay;
        Engine.Scenes["GamePlayAudio"] = () => BootTests.AudioScene();
        Engine.Scenes["HUD"] = BuildHUD;
    }

    /// <summary>Goes from the front end into play as the character select does, and runs until loaded.</summary>
    public static GamePlayManager Start(int numPlayers = 1, bool loadSavedGame = false)
    {
        // Registers only if no GamePlay builder exists, so props a test set after Register are
        // kept.
        if (!Engine.Scenes.ContainsKey("GamePlay")) Register();
        GameContext context = Singleton<GameContext>.Instance;
        // Goes through FrontEnd and waits for that load, then sets the context, then asks for
        // GamePlay.
        GameStateManager.Instance.ChangeState(GameStateManager.State.FrontEnd);
        Engine.RunUntil(() => !GameStateManager.Instance.Loading, 5f);
        context.Set("numPlayers", numPlayers);
        // Player i gets avatar i, so the players are characters 0 to 3 in order.
        for (int i = 0; i < 4; i++) context.Set("avatarID" + i, i);
        context.Set("loadSavedGame", loadSavedGame ? 1 : 0);
        GameStateManager.Instance.ChangeState(GameStateManager.State.GamePlay);
        // The result of RunUntil is not checked; a load longer than five seconds returns whatever
        // instance exists.
        Engine.RunUntil(() => !GameStateManager.Instance.Loading, 5f);
        return GamePlayManager.Instance;
    }

    static void BuildGamePlay()
    {
        Scene.Make<GameSettings>(null, s =>
        {
            // Every character gets its own blank land and sea avatars, so each player's model is a
            // separate object.
            for (int i = 0; i < s.Characters.Length; i++)
            {
                s.Characters[i].name = "Pirate" + i;
                s.Characters[i].landAvatar = Blank("Pirate" + i);
                s.Characters[i].seaAvatar = Blank("Ship" + i);
                s.Characters[i].color = Color.red;
            }
            s.HideoutLocations = Hideouts;
            // Sets the base win odds of the computers' treasure settings to even.
            s.AITreasureSettings.winOddsBase = 0.5f;
        });
        // Clearing the table list leaves every key unresolved, so labels show their keys.
        Scene.Make<StringTableManager>(null, s => s.stringTables.Clear());
        // Calls every factory in Props, in dictionary order, so each scene load gets fresh
        // prefabs.
        Scene.Make<PropManager>(null, p => p.props = Props.Values.Select(make => make()).ToArray());
        // The VFX placeholder carries a ParticleSystem; the VFX array is empty.
        Scene.Make<VFXManager>(null, v => { v.placeholder = Blank("placeholder"); v.placeholder.AddComponent<ParticleSystem>(); v.VFX = new GameObject[0]; });
        Scene.Make<LightManager>(null, l =>
        {
            l.settings.Clear();
            // One light setting per LightManager.State, each lighting a child named after its
            // state.
            foreach (LightManager.State state in Enum.GetValues(typeof(LightManager.State)))
                l.settings.Add(new LightManager.LightSetting { state = state, lightObject = World.Child(l.gameObject, state.ToString()) });
        });
        Scene.Make<Planet>(null, p =>
        {
            // A unit sphere collider for touches on the globe; the globe renderer has five empty
            // material slots.
            p.gameObject.AddComponent<SphereCollider>().radius = 1f;
            World.Child(p.gameObject, "globe").AddComponent<MeshRenderer>().materials = new Material[5];
        });
        Scene.Make<CameraController>(null, c =>
        {
            c.gameObject.AddComponent<Camera>().fieldOfView = 40f;
            c.tag = "MainCamera";
            // Puts the camera kDistance back along −z, looking at the globe at the origin.
            c.transform.position = new Vector3(0, 0, -CameraController.kDistance);
        });
        Scene.Make<InputManager>();
        // Cards in CardType order, weighted by the drawing player's treasure count: back to base only takes a treasure one has.
        Scene.Make<CardManager>(null, c => c.cardList = Enum.GetValues(typeof(CardType)).Cast<CardType>().Where(t => t < CardType.Max)
            .Select(t => new CardManager.CardData { type = t, material = new Material((Shader)null), VOName = "", AiVoName = "",
                weight = new[] { t == CardType.MovementBackToBase ? 0f : 1f, 1f, 1f, 1f, 1f } }).ToList());
        // The land and sea treasure objects are blanks.
        Scene.Make<GamePlayManager>(null, g => { g.landTreasureObject = Blank("LandTreasure"); g.seaTreasureObject = Blank("SeaTreasure"); });
    }

    static void BuildHUD()
    {
        // The HUD camera sits 5 units back along −z, so HUD objects at the origin are in view.
        Scene.Make<HUDCamera>(null, c => { c.gameObject.AddComponent<Camera>(); c.transform.position = new Vector3(0, 0, -5); });
        Scene.Make<NGUICamera>(null, c => c.gameObject.AddComponent<Camera>());
        World.Add<UIRoot>("UIRoot");
        Scene.Make<GUIManager>();
        Scene.Make<ReadyPromptPanel>();
        Scene.Make<AINotification>();
        Scene.Make<PauseButton>();
        Scene.Make<PauseMenu>();
        Scene.Make<Confirmation>(null, c => c.gameObject.AddComponent<DialogLoad>());
        Scene.Make<MovesLeft>();
        Scene.Make<MaxHelp>();
        Scene.Make<MiniGameTutorial>();
        Scene.Make<MiniGameTreasureWin>();
        Scene.Make<MiniGameTreasureLose>();
        Scene.Make<CountDown>();
        Scene.Make<Timer>(null, t =>
        {
            // The timer keeps two digit slots, and the digit names are the strings "0" to "9".
            t.counterStrokes = t.counterStrokes.Take(2).ToList();
            t.counterFills = t.counterFills.Take(2).ToList();
            t.kNumberStroke = t.kNumberFill = Enumerable.Range(0, 10).Select(d => d.ToString()).ToArray();
        });
        Scene.Make<PlayerHealth>(null, h =>
        {
            // Three health meters are kept, each with a "PlayerBust" and hearts "Heart 1" to
            // "Heart 8".
            h.healthMeterObjects = h.healthMeterObjects.Take(3).ToArray();
            foreach (GameObject meter in h.healthMeterObjects)
            {
                World.Child(meter, "PlayerBust").AddComponent<UISprite>();
                for (int i = 1; i <= 8; i++) World.Child(meter, "Heart " + i).AddComponent<UISprite>();
            }
        });
        Scene.Make<BillHealth>();
        // Five info panels, indexed by avatar id.
        Scene.Make<PlayerInfo>(null, p => p.infoPanelPrefabs = Enumerable.Range(0, 5).Select(InfoPanel).ToArray());
        // Each graded corner gets a UIAnchor.
        Scene.Make<ScreenFx>(null, f => f.gradedCorners.ForEach(c => c.gameObject.AddComponent<UIAnchor>()));
        Scene.Make<TutorialHand>();
        // The pirate king win clip lasts six seconds.
        Scene.Make<FourTreasureWin>(null, f => f.PanelAnimation.AddClip(Clip(6f), "FourTreasureWinPirateKing"));
        Scene.Make<GameWin>();
        Scene.Make<TryAgainScreen>();
        Scene.Make<PirateKingIntro>();
        // Each duel screen gets its own five cards and treasure rows, since a card can hang under
        // only one parent.
        Scene.Make<PlayerDuel>(null, d => { d.playerCards = Cards(); Rows(d.playerTreasureParentObject); });
        Scene.Make<PlayerDuelSelect>(null, d =>
        {
            d.playerCards = Cards();
            Rows(d.playerTreasureParentObject);
            // The select screen's card parents get a TweenScale each.
            foreach (GameObject p in d.playerCardParents) p.AddComponent<TweenScale>();
        });
        Scene.Make<PlayerDuelWin>(null, d => { d.playerCards = Cards(); Rows(d.playerTreasureParentObject); });
        Scene.Make<SettingsMenu>();
        Scene.Make<Help>();
        Scene.Make<Credits>();
    }
}

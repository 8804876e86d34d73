/*
 * Creates every object of scene 0 in one pass and wires them into a single BallController. Public
 * fields are assigned directly, while fields named only by a string go through Set, which finds
 * them by reflection. UiObject records each UI object in Named under its name, and Prefab takes
 * templates out of the live scene. Components are added before their fields are filled. That order
 * works only while Host is building, since AddComponent then sends no Awake and Host.Load awakes
 * everything after the builder returns.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds scene 0 in code, as the Unity scene holds it: the BallController with every field that it
/// reads, its prefabs and materials, the table with its pockets, the hurdles, Settings and AdsManager.
/// Floor at y = 0, table about x -3..3 and z -3..3.5, cue spot at the near edge, shots toward +z.
/// </summary>
public static class Scene0
{
    public static readonly string[] Layers = { "Ball", "SpawnedBall" };
    /// <summary>
    /// Each name becomes an inactive UI object that Set assigns to the BallController field of the
    /// same name, so every entry must match a field exactly.
    /// </summary>
    public static readonly string[] ScreenNames = { "pregameScreen", "levelSelectionPanel", "ingameScreen", "Tutorial", "pauseScreen", "shop", "moreBallsScreen", "ballsOver", "levelCompletePanel", "finishScreen" };

    /// <summary>
    /// What the status line reads, by the BallController field name that holds it.
    /// </summary>
    public static Dictionary<string, GameObject> Named = new Dictionary<string, GameObject>();

    /// <summary>
    /// Shared by the spot, the cue point and the last waypoint of both paths, so moving it moves
    /// all four together.
    /// </summary>
    static readonly Vector3 cueSpot = new Vector3(0f, 0f, -2.6f);

    public static void Build()
    {
        // Replaced rather than cleared, so each rebuild starts empty; within one build, a repeated
        // name keeps only the last object UiObject made.
        Named = new Dictionary<string, GameObject>();

        var camera = new GameObject("Camera");
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0f, 9f, -7f);
        new GameObject("EventSystem").AddComponent<EventSystem>();

        // AdsManager.Awake reads these unit ids although they are set after AddComponent, which
        // holds only because Awake is deferred during the build.
        var ads = new GameObject("Ads").AddComponent<AdsManager>();
        ads.interstitialAdUnitId = "interstitial";
        ads.bannerAdUnitId = "banner";

        var settings = new GameObject("Settings").AddComponent<Settings>();
        // Three shop entries priced 0, 3 and 6, whose textures ShopItem names skin0, skin3 and
        // skin6.
        settings.items = new[] { ShopItem(0), ShopItem(3), ShopItem(6) };

        var controllerObject = new GameObject("BallController");
        controllerObject.AddComponent<AudioSource>();
        var bc = controllerObject.AddComponent<BallController>();

        // Preset(0.1f, 0.2f), for one, gives a gray background of 0.1 and a table colour of (0,
        // 0.5, 0.2).
        bc.presets = new[] { Preset(0.1f, 0.2f), Preset(0.3f, 0.1f), Preset(0.2f, 0.4f) };
        bc.background = WithRenderer("Background", new Material());
        bc.table = new[] { WithRenderer("Table", new Material()) };
        bc.materials = new[] { Colour("Yellow", 1f, 0.9f, 0.1f), Colour("Red", 0.9f, 0.1f, 0.1f), Colour("Green", 0.1f, 0.8f, 0.2f), Colour("Purple", 0.6f, 0.2f, 0.8f), Colour("Blue", 0.1f, 0.4f, 0.9f) };
        bc.grayMaterial = Colour("Gray", 0.5f, 0.5f, 0.5f);
        bc.allInOneMaterial = Colour("AllInOne", 1f, 1f, 1f);
        bc.trailMaterial = new Material();
        bc.defaultTexture = new Texture();
        bc.strength = 9f;
        bc.maxBallsCnt = 20;
        bc.arrowFailColor = new Color(1f, 0.2f, 0.2f, 1f);
        bc.warningColor = new Color(1f, 0.3f, 0.3f, 1f);
        bc.buttonSound = new AudioClip { name = "button" };
        bc.mergeSound = new AudioClip { name = "merge" };
        bc.explodeSound = new AudioClip { name = "explode" };

        var ball = new GameObject("Ball");
        ball.transform.localScale = Vector3.one * 0.5f;
        // The prefab takes materials[0], Yellow, so the materials array must be filled before this
        // line.
        ball.AddComponent<Renderer>().sharedMaterial = bc.materials[0];
        // Freezing y keeps balls on the floor plane at y = 0.
        ball.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionY;
        ball.AddComponent<SphereCollider>();
        ball.AddComponent<Ball>();
        // Host.Prefab takes the object out of Host's object list, so Load never awakes or updates
        // it; only its clones made by Instantiate are awoken and run.
        bc.ball = Prefab(ball);

        var gem = new GameObject("Gem");
        gem.transform.localScale = Vector3.one * 0.6f;
        gem.AddComponent<SphereCollider>().isTrigger = true;
        gem.AddComponent<Gem>();
        bc.gem = Prefab(gem);
        var gemParticle = new GameObject("GemParticle");
        gemParticle.AddComponent<Rigidbody>();
        bc.gemParticle = Prefab(gemParticle);
        // These UI prefabs still land in Named through UiObject, even though Prefab takes them out
        // of the scene.
        bc.scoreItemPrefab = Prefab(UiObject("ScoreItem", true));
        bc.gemItemPrefab = Prefab(UiObject("GemItem", true));
        bc.ballsItemPrefab = Prefab(UiObject("BallsItem", true));
        bc.ringPrefab = Prefab(UiObject("Ring", true));

        bc.spot = new GameObject("Spot");
        bc.spot.transform.position = cueSpot;
        bc.point = Point("CuePoint", cueSpot);
        bc.spawnPoint = Point("SpawnPoint", new Vector3(-4f, 0f, -4f));
        // Both paths start off the table and end at the cue spot: one from (-2.5, -4), past the
        // near edge, the other from (-4, -2.6), past the left side.
        bc.waypoints = new[] { Waypoint(-2.5f, -4f, 0.3f), Waypoint(cueSpot.x, cueSpot.z, 0.4f) };
        bc.waypoints2 = new[] { Waypoint(-4f, -2.6f, 0.3f), Waypoint(cueSpot.x, cueSpot.z, 0.4f) };
        var startPoints = new List<Transform>();
        // Twelve start points, four per row: x runs -1.8, -0.6, 0.6, 1.8, and the rows sit at z
        // 0.4, 1.4 and 2.4.
        for (int row = 0; row < 3; row++)
        {
            for (int column = 0; column < 4; column++)
                startPoints.Add(Point("StartPoint", new Vector3(-1.8f + 1.2f * column, 0f, 0.4f + row)));
        }
        bc.startPoints = startPoints.ToArray();

        // Even i goes to x = -3 and odd i to x = 3, while i / 2 gives z = -3, 0.25 and 3.5, so i =
        // 3 lands at (3, 0, 0.25), halfway along the right side.
        for (int i = 0; i < 6; i++)
        {
            var pocket = new GameObject("Pocket");
            pocket.transform.position = new Vector3(i % 2 == 0 ? -3f : 3f, 0f, -3f + 3.25f * (i / 2));
            pocket.transform.localScale = Vector3.one * 0.9f;
            pocket.AddComponent<SphereCollider>().isTrigger = true;
            pocket.AddComponent<Pocket>();
        }

        var hurdlesParent = new GameObject("Hurdles").AddComponent<HurdlesParent>();
        hurdlesParent.hurdles = new GameObject[10];
        // Ten hurdles 0.5 apart, from x = -2.25 to 2.25 on the line z = -0.6, between the cue spot
        // and the start points; all start inactive and are held only by the hurdles array.
        for (int i = 0; i < 10; i++)
        {
            var hurdle = new GameObject("Hurdle" + i);
            hurdle.transform.position = new Vector3(-2.25f + 0.5f * i, 0f, -0.6f);
            hurdle.transform.localScale = Vector3.one * 0.6f;
            hurdle.AddComponent<SphereCollider>();
            hurdle.SetActive(false);
            hurdlesParent.hurdles[i] = hurdle;
        }
        // Goes through Set rather than plain assignment, so it works whether or not the field is
        // public.
        Set(bc, "hurdlesParent", hurdlesParent);

        // Screens and texts: plain UI objects with the CanvasGroup, Image and Text they are read through.
        foreach (var name in ScreenNames)
            Set(bc, name, UiObject(name, false));
        foreach (var name in new[] { "UI", "arrow", "failBackground", "ballsOverDim", "ballzBadge", "warningImages", "warningImagesNoAnim", "warningCounter", "playButton2Scale", "playButtonGlow", "finishScreenScores", "finishScreenButtons", "finishScreenVideo", "finishScreenReplay", "moreBallsCountdown", "moreBallsTexts", "moreBallsNoThanks", "TutorialFinger", "soundsOffText", "soundsOnText", "shopVideo", "shopReward" })
            Set(bc, name, UiObject(name, true));
        // Must follow the loop above, which fills these three fields; alpha 0 hides the warnings
        // while their objects stay active.
        foreach (var warning in new[] { bc.warningImages, bc.warningImagesNoAnim, bc.warningCounter })
            warning.GetComponent<CanvasGroup>().alpha = 0f;
        bc.failBackground.SetActive(false);
        bc.ballsOverDim.SetActive(false);
        bc.soundsOffButtons = new[] { UiObject("soundsOffButton", true) };
        bc.soundsOnButtons = new[] { UiObject("soundsOnButton", true) };
        bc.shopAttention = new[] { UiObject("shopAttention", false), UiObject("shopButtonAttention", false) };
        bc.shopContent = UiObject("shopContent", true).transform as RectTransform;
        bc.additionalBallsButton = UiObject("additionalBallsButton", true).AddComponent<Button>();
        bc.back = UiObject("back", false).GetComponent<Image>();
        bc.hightlightImage = UiObject("hightlightImage", false).GetComponent<Image>();
        bc.ballzBadgeStartPoint = Place("ballzBadgeStartPoint", 0f);
        bc.ballzBadgeEndPoint = Place("ballzBadgeEndPoint", 300f);
        // The badge starts at its end point, y = 300, not at its start point at y = 0.
        bc.ballzBadge.transform.position = bc.ballzBadgeEndPoint.position;
        bc.TutorialFingetStart = Place("TutorialFingetStart", 0f);
        bc.TutorialFingetEnd = Place("TutorialFingetEnd", 200f);

        foreach (var name in new[] { "ingameScore", "ballsCounter", "goalText" })
            Set(bc, name, UiObject(name, true).GetComponent<Text>());
        bc.currentScore = new[] { UiObject("currentScore", true).GetComponent<Text>(), UiObject("finishScore", true).GetComponent<Text>() };
        bc.bestScore = new[] { UiObject("bestScore", true).GetComponent<Text>() };
        bc.gemsCounter = new[] { UiObject("gemsCounter", true).GetComponent<Text>() };
    }

    /// <summary>
    /// Gives every UI object the same four components, so any of them can be read as a CanvasGroup,
    /// Image or Text. AddComponent&lt;RectTransform&gt; replaces the plain Transform, which lets
    /// callers cast transform to RectTransform.
    /// </summary>
    static GameObject UiObject(string name, bool active)
    {
        var ui = new GameObject(name);
        ui.AddComponent<RectTransform>();
        ui.AddComponent<CanvasGroup>();
        ui.AddComponent<Image>();
        ui.AddComponent<Text>();
        ui.SetActive(active);
        Named[name] = ui;
        return ui;
    }

    static RectTransform Place(string name, float y)
    {
        var place = UiObject(name, true).transform as RectTransform;
        place.position = new Vector3(0f, y, 0f);
        return place;
    }

    /// <summary>
    /// Sets a field as Unity's serializer does, private ones too.
    /// </summary>
    static void Set(BallController bc, string field, object value)
    {
        // GetField gives null for a name with no such field, and SetValue on that null throws, so
        // a misspelt name stops the whole build.
        var info = typeof(BallController).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        info.SetValue(bc, value);
    }

    static GameObject Prefab(GameObject prefab)
    {
        Host.Prefab(prefab);
        return prefab;
    }

    static GameObject WithRenderer(string name, Material material)
    {
        var obj = new GameObject(name);
        obj.AddComponent<Renderer>().sharedMaterial = material;
        return obj;
    }

    static Material Colour(string name, float r, float g, float b)
    {
        var material = new Material { name = name };
        // _Color is the main colour property of Unity's standard shaders; alpha is always 1.
        material.SetColor("_Color", new Color(r, g, b, 1f));
        return material;
    }

    static Transform Point(string name, Vector3 position)
    {
        var point = new GameObject(name);
        point.transform.position = position;
        return point.transform;
    }

    static BallController.Waypoint Waypoint(float x, float z, float time)
    {
        return new BallController.Waypoint { point = Point("Waypoint", new Vector3(x, 0f, z)), time = time, ease = LeanTweenType.linear };
    }

    static BallController.Preset Preset(float background, float table)
    {
        // Green is table + 0.3 and blue is table, so 0.1 gives a table colour of (0, 0.4, 0.1).
        return new BallController.Preset { backgroundColor = new Color(background, background, background, 1f), tableColor = new Color(0f, table + 0.3f, table, 1f) };
    }

    static Settings.ShopItem ShopItem(int price)
    {
        return new Settings.ShopItem { texture = new Texture { name = "skin" + price }, price = price };
    }
}

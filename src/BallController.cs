/*
 * Runs one round of a ball-shooting table game from a single scene component: it fills a queue of
 * ball materials, moves the next ball along waypoints to a launch point, and fires it along a
 * dragged aim angle when the mouse is released. Update drives each frame by pruning destroyed
 * balls, moving the ready ball into the shot slot, preparing the next ball, refreshing counters
 * and reading input. Other components call the public handlers (OnMerge, RemoveBall, FailedBall,
 * OnGemCollected, BallPot), which spawn fragments, add score and gems to PlayerPrefs and update
 * level goals. After each shot CheckFail waits for every tracked ball to stop; if nothing is left
 * to shoot it plays the balls-over sequence, clears the table one ball at a time and shows the
 * finish screen. Menu, restart and next-level actions reload scene 0, and a static flag plus a
 * static level number carry the player's choice across that reload.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.UI;
using UnityEngine;
using GoogleMobileAds.Api;
using GoogleMobileAds;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

/// <summary>
/// Awake stores the component in the static Instance, which CanMerge and outside callers read, so
/// with several controllers the last one to wake is the one they reach.
/// </summary>
public class BallController : MonoBehaviour
{
    /// <summary>
    /// Background and table color pairs; StartGame uses one per game, taken from a shuffled static
    /// copy.
    /// </summary>
    public Preset[] presets;
    [Serializable]
    public class Preset
    {
        public Color backgroundColor;
        public Color tableColor;
    }

    /// <summary>
    /// One leg of the path the ready ball travels: MoveWaypoints tweens to point over time seconds
    /// with the given LeanTween easing.
    /// </summary>
    [Serializable]
    public class Waypoint
    {
        public Transform point;
        public float time;
        public LeanTweenType ease;
    }

    /// <summary>
    /// Remaining extra-ball purchases for this scene load; each press of the button decrements it
    /// and costs additionalBallCost gems.
    /// </summary>
    public int maxAdditionalBalls = 5;
    public int additionalBallCost = 1;
    public GameObject background;
    public GameObject[] table;
    public Material[] materials;
    public Material grayMaterial;
    public Material allInOneMaterial;
    public Material trailMaterial;
    public GameObject spot;
    public GameObject arrow;
    public Color arrowFailColor;
    public GameObject failBackground;
    public Button additionalBallsButton;
    /// <summary>
    /// Number of colored balls SpawnStartBalls places on the table at the start, one per distinct
    /// start point.
    /// </summary>
    public int startBallsCount = 8;
    /// <summary>
    /// Size factors picked at random for fragments and particles; each is later multiplied by 0.3,
    /// so pieces end up between 0.12 and 0.24 of unit scale.
    /// </summary>
    private float[] scales = new float[] { 0.4f, 0.5f, 0.6f, 0.7f, 0.8f };

    public GameObject gem;
    public GameObject gemParticle;
    public GameObject ball;
    public GameObject poolBall;
    public Material lineMaterial;
    /// <summary>
    /// Total balls queued when a game starts; LevelSettings overwrites it per level before
    /// StartGame reads it.
    /// </summary>
    public int maxBallsCnt;
    /// <summary>
    /// Shooting position: Spawn lifts the ball to 0.4 above it, then settles it here with an
    /// elastic ease.
    /// </summary>
    public Transform point;
    /// <summary>
    /// Where PrepareNextBall instantiates each new ready ball before it travels its waypoint path.
    /// </summary>
    public Transform spawnPoint;
    public Transform spawnPoint2;
    /// <summary>
    /// PrepareNextBall picks this path or waypoints2 with equal odds; each must hold at least one
    /// waypoint.
    /// </summary>
    public Waypoint[] waypoints;
    public Waypoint[] waypoints2;
    public Transform wbSpawnPoint;
    /// <summary>
    /// SpawnStartBalls removes each point once used, so this needs at least startBallsCount
    /// entries.
    /// </summary>
    public Transform[] startPoints;

    public GameObject UI;
    public GameObject scoreItemPrefab;
    public GameObject gemItemPrefab;
    public GameObject ballsItemPrefab;
    public GameObject ringPrefab;
    public Text[] currentScore;
    public Text ingameScore;
    public Text[] bestScore;
    public Text ballsCounter;
    /// <summary>
    /// Captured in Awake; every counter punch resets to it first so repeated punches never compound
    /// the scale.
    /// </summary>
    private Vector3 ballCounterInitScale;

    public GameObject ballsOver;
    public GameObject ballsOverDim;
    public GameObject ballzBadge;
    public RectTransform ballzBadgeStartPoint;
    public RectTransform ballzBadgeEndPoint;

    public GameObject warningImages;
    public GameObject warningImagesNoAnim;
    public GameObject warningCounter;
    public Color warningColor;

    public GameObject pregameScreen;
    public GameObject playButton2Scale;
    public GameObject playButtonGlow;
    public GameObject ingameScreen;

    public GameObject finishScreen;
    public GameObject finishScreenScores;
    public GameObject finishScreenButtons;
    public GameObject finishScreenVideo;
    public GameObject finishScreenGemsReward;
    public GameObject finishScreenReplay;

    public GameObject moreBallsScreen;
    public GameObject moreBallsCountdown;
    public GameObject moreBallsCountdownText;
    public GameObject moreBallsTexts;
    public GameObject moreBallsNoThanks;
    public Image moreBallProgressBar;

    public GameObject pauseScreen;

    public static BallController Instance;
    /// <summary>
    /// Launch speed of a shot; fragment and particle velocities are fractions of it.
    /// </summary>
    public float strength;
    private float borderScale;
    private float lowerBorderScale;
    private float lowerBorderScaleInitial;

    /// <summary>
    /// Queue of materials for balls still to be shot, with index 0 next; Awake replaces whatever
    /// the inspector holds with an empty list.
    /// </summary>
    [SerializeField]
    private List<Material> poolBalls;
    private List<GameObject> whiteBalls;
    /// <summary>
    /// Filled by Awake but otherwise read nowhere in this class.
    /// </summary>
    private List<Ball> stonedBalls;
    /// <summary>
    /// Balls on the table that CheckFail waits on and Fail clears; destroyed entries become null
    /// and Update prunes them.
    /// </summary>
    private List<GameObject> balls;

    /// <summary>
    /// Ball in the shot slot; null from the moment it is fired until Spawn promotes the next ready
    /// ball.
    /// </summary>
    private GameObject obj;
    /// <summary>
    /// Ball travelling the waypoint path; readyObjReady turns true only when it reaches the last
    /// waypoint.
    /// </summary>
    private GameObject readyObj;
    private bool readyObjReady;
    /// <summary>
    /// True once Spawn's lift finishes and the collider is enabled; a mouse release fires only
    /// while this holds.
    /// </summary>
    private bool objReady;

    /// <summary>
    /// When set, the next PrepareNextBall makes a gray ball; nextFailBall counts shots until the
    /// flag is set, nextGem counts shots until a gem appears.
    /// </summary>
    private bool failedBall;
    private int nextFailBall;
    private int nextGem;
    private int score;

    private bool wasKinematic;

    /// <summary>
    /// True while a round is in play; Update skips gameplay and input, warnings are suppressed and
    /// removed balls score 1 instead of 5 while it is false.
    /// </summary>
    bool started;
    /// <summary>
    /// Set on the first shot of the round; StartTutorialOnInactivity reads it.
    /// </summary>
    bool shotMade;
    /// <summary>
    /// Base rotation of the aim spot; each drag applies its yaw on top of this value.
    /// </summary>
    Quaternion spotInitialRotation;
    Color arrowInitialColor;
    Color ballsCounterInitialColor;
    Vector3 cameraInitialPos;


    public Image back;

    public GameObject Tutorial;
    public GameObject TutorialFinger;
    public RectTransform TutorialFingetStart;
    public RectTransform TutorialFingetEnd;
    public Image hightlightImage;

    public GameObject[] soundsOffButtons;
    public GameObject[] soundsOnButtons;
    public GameObject soundsOffText;
    public GameObject soundsOnText;

    public GameObject shop;
    public RectTransform shopContent;
    public GameObject shopVideo;
    public GameObject shopReward;

    public Texture defaultTexture;

    public AudioClip buttonSound;
    public AudioClip mergeSound;
    public AudioClip explodeSound;

    public Text[] gemsCounter;
    public GameObject[] shopAttention;

    bool tutorialRunning;

    /// <summary>
    /// LeanTween ids where -1 means no tween is running; they let a new effect cancel or skip an
    /// old one instead of stacking.
    /// </summary>
    int additionalBallsButtonTween = -1;
    int shakeCameraId = -1;

    int hightlightTweenId = -1;
    int updateScoreTweenId = -1;
    int warningLoopId = -1;

    /// <summary>
    /// Lets other components ask whether merging is allowed; it mirrors started, so merges stop
    /// once the round has ended.
    /// </summary>
    public static bool CanMerge
    {
        get
        {
            return Instance.started;
        }
    }

    /// <summary>
    /// All sounds share one AudioSource, so each play swaps clip and pitch and cuts off any sound
    /// already playing.
    /// </summary>
    void PlayButtonSound()
    {
        if (IsSoundsEnabled())
        {
            GetComponent<AudioSource>().clip = buttonSound;
            GetComponent<AudioSource>().pitch = 0.65f;
            GetComponent<AudioSource>().Play();
        }
    }

    /// <summary>
    /// Only plays the click sound.
    /// </summary>
    public void OnRestorePurchases()
    {
        PlayButtonSound();
    }

    public void OnNoAds()
    {
        PlayButtonSound();
    }

    public void OnLeaderboard()
    {
        PlayButtonSound();
    }

    /// <summary>
    /// Opens the app's store page, then plays the click.
    /// </summary>
    public void OnRateUs()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.snookerBombs");

        PlayButtonSound();
    }

    /// <summary>
    /// Fades the pause screen in over 0.1 s; Update skips gameplay while the pause screen is
    /// active.
    /// </summary>
    public void OnPause()
    {
        pauseScreen.SetActive(true);
        pauseScreen.GetComponent<CanvasGroup>().alpha = 0f;
        LeanTween.value(0f, 1f, 0.1f).setOnUpdate(value =>
        {
            pauseScreen.GetComponent<CanvasGroup>().alpha = value;
        });

        PlayButtonSound();
    }

    /// <summary>
    /// Gameplay stays paused until the fade-out completes and deactivates the screen, because
    /// Update checks activeSelf.
    /// </summary>
    public void OnPlayFromPause()
    {
        pauseScreen.GetComponent<CanvasGroup>().alpha = 0f;
        LeanTween.value(1f, 0f, 0.1f).setOnUpdate(value =>
        {
            pauseScreen.GetComponent<CanvasGroup>().alpha = value;
        }).setOnComplete(() =>
        {
            pauseScreen.SetActive(false);
        });
    }

    /// <summary>
    /// PlayerPrefs.GetInt returns 0 for a missing key, so sounds are on until the player mutes
    /// them.
    /// </summary>
    public bool IsSoundsEnabled()
    {
        return PlayerPrefs.GetInt("nosounds") == 0;
    }

    /// <summary>
    /// Shows whichever set of buttons and label matches the stored setting.
    /// </summary>
    void ShowSoundSetting()
    {
        foreach (var item in soundsOffButtons)
            item.SetActive(!IsSoundsEnabled());

        foreach (var item in soundsOnButtons)
            item.SetActive(IsSoundsEnabled());

        soundsOnText.SetActive(IsSoundsEnabled());
        soundsOffText.SetActive(!IsSoundsEnabled());
    }


    /// <summary>
    /// Toggles the stored flag: writes 1 when sounds are currently on and 0 when off.
    /// </summary>
    public void OnMute()
    {
        PlayerPrefs.SetInt("nosounds", IsSoundsEnabled() ? 1 : 0);

        ShowSoundSetting();

        // Runs after the toggle, so the click is heard only when sounds have just been turned on.
        PlayButtonSound();
    }

    /// <summary>
    /// Settings does the shop opening; the video and reward panels always start hidden.
    /// </summary>
    public void OnOpenShop()
    {
        Settings.Instance.OnOpenShop(shop, shopContent);

        shopVideo.SetActive(false);
        shopReward.SetActive(false);
    }

    public void OnCloseShop()
    {
        Settings.Instance.OnCloseShop(shop, shopContent);
    }

    /// <summary>
    /// Cancelling every tween first keeps callbacks from touching scene objects during the reload;
    /// Restarting false makes the reloaded Start stay on the pregame screen.
    /// </summary>
    public void OnMainMenu()
    {
        LeanTween.cancelAll();

        poolBalls = null;
        whiteBalls = null;
        stonedBalls = null;
        balls = null;
        objReady = false;
        readyObjReady = false;
        Settings.Restarting = false;

        Application.LoadLevel(0);

        started = false;
        shotMade = false;

        PlayButtonSound();
    }

    /// <summary>
    /// Restarting true makes the reloaded Start call OnPlay straight away with the static
    /// levelNumber, skipping the pregame fade.
    /// </summary>
    public void OnRestart()
    {
        LeanTween.cancelAll();

        poolBalls = null;
        whiteBalls = null;
        stonedBalls = null;
        balls = null;
        objReady = false;
        readyObjReady = false;
        Settings.Restarting = true;

        Application.LoadLevel(0);

        started = false;
        shotMade = false;

        PlayButtonSound();
    }

    /// <summary>
    /// Entry point for a round; LevelSettings must run before StartGame because it sets maxBallsCnt
    /// and the goal that StartGame and BallPot read.
    /// </summary>
    public void OnPlay(int levelNumber)
    {
        
        //show interstitial video
        if (AdsManager.instance.interstitial.IsLoaded())
        {
            AdsManager.instance.interstitial.Show();
        }
        LevelSettings(levelNumber);

        //hide pregame screen
        if (!Settings.Restarting)
        {
            // Coming from the menu the pregame screen fades out over 0.2 s; after a restart it is
            // hidden at once.
            LeanTween.value(1f, 0f, 0.2f).setOnUpdate(value =>
            {
                pregameScreen.GetComponent<CanvasGroup>().alpha = value;
            }).setOnComplete(() =>
            {
                // Restores alpha after hiding so the screen is fully visible the next time it is
                // activated.
                pregameScreen.GetComponent<CanvasGroup>().alpha = 1f;
                pregameScreen.SetActive(false);
            });
        }
        else
        {
            pregameScreen.GetComponent<CanvasGroup>().alpha = 1f;
            pregameScreen.SetActive(false);
        }

        //init ingame screen
        warningImages.GetComponent<CanvasGroup>().alpha = 0f;
        warningImagesNoAnim.GetComponent<CanvasGroup>().alpha = 0f;
        warningCounter.GetComponent<CanvasGroup>().alpha = 0f;
        finishScreen.SetActive(false);
        moreBallsScreen.SetActive(false);
        ingameScreen.SetActive(true);
        UI.SetActive(true);

        UpdateGemsCounter();

        // Clamps a stored negative gem count back to 0.
        if (PlayerPrefs.GetInt("gems") < 0)
            PlayerPrefs.SetInt("gems", 0);
        additionalBallsButton.gameObject.SetActive(false);

        //set level material
        Texture texture = Settings.Instance.GetSelectedItem().texture;
        foreach (var mat in materials)
        {
            mat.SetTexture("_MainTex", texture);
        }

        // started is set only after StartGame, so the ball counts computed during setup never
        // trigger the low-balls warning.
        StartGame();

        started = true;
        shotMade = false;

        PlayButtonSound();
        Settings.Instance.ShowBanner();
    }

    /// <summary>
    /// Needs a purchase left and enough gems; for example with cost 1 and 3 gems the player drops
    /// to 2 gems and one random material is appended to the end of the queue.
    /// </summary>
    public void OnMoreBallsPressed()
    {
        if (maxAdditionalBalls > 0 && additionalBallCost <= PlayerPrefs.GetInt("gems"))
        {
            maxAdditionalBalls--;
            PlayerPrefs.SetInt("gems", PlayerPrefs.GetInt("gems") - additionalBallCost);
            UpdateGemsCounter();

            SpawnPool(1);

            // Cancelling with callOnComplete and resetting the scale keeps the punch from starting
            // on an already enlarged counter.
            LeanTween.cancel(ballsCounter.gameObject, true);
            ballsCounter.transform.localScale = ballCounterInitScale;
            LeanTween.scale(ballsCounter.gameObject, ballCounterInitScale * 1.6f, 0.4f).setEase(LeanTweenType.punch);
            LeanTween.cancel(additionalBallsButtonTween);
            additionalBallsButton.GetComponent<CanvasGroup>().alpha = 1f;
            // After a 0.8 s delay the button fades over 1.5 s, and the completion disables the
            // Button component, not its game object.
            additionalBallsButtonTween = LeanTween.value(1f, 0f, 1.5f).
                setDelay(0.8f).
                setOnUpdate(value =>
                {
                    additionalBallsButton.GetComponent<CanvasGroup>().alpha = value;
                })
            .setOnComplete(() =>
            {
                additionalBallsButton.enabled = false;
            })
            .uniqueId;

            
        }
    }

    /// <summary>
    /// Runs before Start, so Instance and the lists exist before any other component or OnPlay uses
    /// them.
    /// </summary>
    void Awake()
    {
        Instance = this;

        poolBalls = new List<Material>();
        whiteBalls = new List<GameObject>();
        stonedBalls = new List<Ball>();
        balls = new List<GameObject>();
        failedBall = false;
        // Integer Random.Range excludes the upper bound, so the first gray ball is armed after 7
        // to 9 shots and the first gem appears after 5 to 7.
        nextFailBall = UnityEngine.Random.Range(6, 9);
        nextGem = UnityEngine.Random.Range(5, 8);

        spotInitialRotation = spot.transform.rotation;
        arrowInitialColor = arrow.GetComponent<Image>().color;
        arrow.SetActive(false);
        ballsCounterInitialColor = ballsCounter.color;
        ballCounterInitScale = ballsCounter.transform.localScale;

        // Shakes snap back to this position before each new offset so repeated shakes never drift
        // the camera.
        cameraInitialPos = Camera.main.transform.position;
    }

    /// <summary>
    /// Cancels any running shake, returns to the start position, then punches toward a random
    /// offset in the screen plane, up to 0.07 for light or 0.18 for strong, which the punch ease
    /// brings back.
    /// </summary>
    void ShakeCamera(bool strong)
    {
        LeanTween.cancel(shakeCameraId);

        Camera.main.transform.position = cameraInitialPos;

        var offset = UnityEngine.Random.onUnitSphere;
        offset.z = 0;

        shakeCameraId = LeanTween.move(Camera.main.gameObject, Camera.main.transform.position + offset * (!strong ? 0.07f : 0.18f), 0.3f).setEase(LeanTweenType.punch).setMoveLocal().setOnComplete(() =>
        {
            shakeCameraId = -1;
        }).uniqueId;
    }

    /// <summary>
    /// Locks the frame rate at 60, shows the pregame screen, and starts endless ping-pong pulses on
    /// the play button and its glow.
    /// </summary>
    void Start()
    {
        Application.targetFrameRate = 60;

        pregameScreen.SetActive(true);
        ingameScreen.SetActive(false);
        finishScreen.SetActive(false);
        UI.SetActive(false);

        LeanTween.scale(playButton2Scale, playButton2Scale.transform.localScale * 1.1f, 0.4f).setLoopPingPong().setEase(LeanTweenType.easeInOutSine);
        LeanTween.value(1f, 0.3f, 1f).setLoopPingPong().setEase(LeanTweenType.easeInOutSine).setOnUpdate(value =>
        {
            playButtonGlow.GetComponent<CanvasGroup>().alpha = value;
        });

        if (Settings.Restarting)
        {
            // OnPlay reads Restarting to skip the pregame fade, so the flag is cleared only after
            // it returns.
            OnPlay(levelNumber);
            Settings.Restarting = false;
        }

        ShowSoundSetting();

        AdsManager.instance.bannerView.Show();


    }

    /// <summary>
    /// Writing 1 to "tutorial" makes every later game use the inactivity path instead;
    /// tutorialRunning stops the fade-in from overwriting a fade-out started by StopTutorial.
    /// </summary>
    void StartTutorial()
    {
        PlayerPrefs.SetInt("tutorial", 1);

        tutorialRunning = true;

        Tutorial.SetActive(true);
        Tutorial.GetComponent<CanvasGroup>().alpha = 0f;
        LeanTween.value(0f, 1f, 0.2f).setOnUpdate(value =>
        {
            if (tutorialRunning)
            {
                Tutorial.GetComponent<CanvasGroup>().alpha = value;
            }
        });

        // The finger ping-pongs between the two markers every 1.5 s until StopTutorial cancels it.
        TutorialFinger.transform.position = TutorialFingetStart.position;
        LeanTween.move(TutorialFinger, TutorialFingetEnd.position, 1.5f).setEaseInOutSine().setLoopPingPong();
    }

    /// <summary>
    /// Called on every press and every shot, even when no tutorial is showing; it fades from the
    /// current alpha and deactivates the panel at the end.
    /// </summary>
    void StopTutorial()
    {
        tutorialRunning = false;

        LeanTween.cancel(TutorialFinger);
        LeanTween.value(Tutorial.GetComponent<CanvasGroup>().alpha, 0f, 0.2f).setOnUpdate(value =>
        {
            Tutorial.GetComponent<CanvasGroup>().alpha = value;
        }).setOnComplete(() =>
        {
            Tutorial.SetActive(false);
        });
    }

    /// <summary>
    /// Shows the tutorial only if no shot has been fired in the first 3 seconds.
    /// </summary>
    IEnumerator StartTutorialOnInactivity()
    {
        yield return new WaitForSeconds(3f);
        if (!shotMade)
        {
            StartTutorial();
        }
    }

    /// <summary>
    /// Static, so it survives scene reloads and colors cycle across games like a shuffled deck; the
    /// index starts at int.MaxValue to force a shuffle on the first game.
    /// </summary>
    static List<Preset> presetsCopy;
    static int presetIndex = int.MaxValue;
    void StartGame()
    {
        // Reshuffles only when the deck is used up; with 4 presets, games 1 to 4 each get a
        // different preset and game 5 shuffles again.
        if (presetIndex >= presets.Length)
        {
            presetsCopy = new List<Preset>(presets);

            presetIndex = 0;
            // Fisher-Yates shuffle: each slot swaps with a random slot from itself to the end.
            for (int i = 0; i < presetsCopy.Count; i++)
            {
                Preset temp = presetsCopy[i];
                int randomIndex = UnityEngine.Random.Range(i, presetsCopy.Count);
                presetsCopy[i] = presetsCopy[randomIndex];
                presetsCopy[randomIndex] = temp;
            }
        }

        // Writes to sharedMaterial, so every renderer using that material changes color, not just
        // this object.
        background.GetComponent<Renderer>().sharedMaterial.SetColor("_Color", presetsCopy[presetIndex].backgroundColor);
        foreach(var item in table)
          item.GetComponent<Renderer>().sharedMaterial.SetColor("_Color", presetsCopy[presetIndex].tableColor);
        presetIndex++;

        // For a player's first two games only a third of the queue is random; for example
        // maxBallsCnt 10 gives 7 balls drawn from two adjacent colors, then 3 random ones. The
        // "tutor" count reads 0 then 1, so from the third game on all 10 are random.
        int pcnt = maxBallsCnt / 3;
        if (PlayerPrefs.GetInt("tutor") > 1)
        {
            pcnt = maxBallsCnt;
        }
        else
        {
            PlayerPrefs.SetInt("tutor", PlayerPrefs.GetInt("tutor") + 1);
        }

        SpawnFirstPool(maxBallsCnt - pcnt);
        SpawnPool(pcnt);

        // Prepared before the start balls appear so the first ball is already travelling its path.
        PrepareNextBall();

        StartCoroutine(SpawnStartBalls());

        // Adding 0 refreshes the score labels without the punch animation.
        UpdateScore(0);

        // A player who has never seen the tutorial gets it at once.
        if(PlayerPrefs.GetInt("tutorial") == 0)
        {
            StartTutorial();
        }
        else
        {
            StartCoroutine(StartTutorialOnInactivity());
        }
    }

    /// <summary>
    /// Assigns shuffled materials round-robin, so colors repeat only after all are used; with 5
    /// materials and 8 balls the first 5 differ and the last 3 reuse the first three of that order.
    /// Balls appear 0.05 s apart and grow elastically from zero size.
    /// </summary>
    IEnumerator SpawnStartBalls()
    {
        List<Material> materialsCopy = new List<Material>(materials);
        for (int i = 0; i < materialsCopy.Count; i++)
        {
            Material temp = materialsCopy[i];
            int randomIndex = UnityEngine.Random.Range(i, materialsCopy.Count);
            materialsCopy[i] = materialsCopy[randomIndex];
            materialsCopy[randomIndex] = temp;
        }
        int materialIndex = 0;

        List<Transform> startPointsCopy = new List<Transform>(startPoints);
        for (int i = 0; i < startBallsCount; i++)
        {
            var randomIndex = UnityEngine.Random.Range(0, startPointsCopy.Count);
            var startBall = Instantiate(ball, startPointsCopy[randomIndex].position, Quaternion.identity);
            startBall.transform.localScale = Vector3.zero;
            // Wraps back to the first shuffled material once the list is used up.
            var material = materialsCopy[materialIndex++];
            if (materialIndex >= materialsCopy.Count)
                materialIndex = 0;
            startBall.GetComponentInChildren<Renderer>().sharedMaterial = material;
            LeanTween.scale(startBall, ball.transform.localScale, 0.8f).setEase(LeanTweenType.easeOutElastic).setOnComplete(() =>
            {
                // Runs only once the grow tween has reached full size, after which Ball refreshes
                // its stored scale and its mass.
                startBall.GetComponent<Ball>().UpdateInitialScale();
                startBall.GetComponent<Ball>().UpdateMass();
            });

            startBall.GetComponent<Ball>().RandomizeViewRotation();
            balls.Add(startBall);

            startPointsCopy.RemoveAt(randomIndex);

            yield return new WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// Appends one material chosen uniformly from materials.
    /// </summary>
    void SpawnPoolOne()
    {
        poolBalls.Add(materials[UnityEngine.Random.Range(0, materials.Length)]);
        Debug.Log("Add a ball");
    }

    /// <summary>
    /// Appends the all-in-one material; PrepareNextBall turns that entry into a special ball and
    /// never a gray one.
    /// </summary>
    void SpawnSpecial()
    {
        poolBalls.Add(allInOneMaterial);
        Debug.Log("Add a  special ball");
    }

    /// <summary>
    /// Fills the queue from two neighbouring materials; with 6 materials randomIndex is 0 to 3,
    /// giving pairs (0,1) to (3,4), so the last material is never picked here. It needs at least
    /// two materials.
    /// </summary>
    void SpawnFirstPool(int count)
    {
        var temp = new List<Material>();

        int randomIndex = UnityEngine.Random.Range(0, materials.Length-2);

        temp.Add((materials[randomIndex]));
        temp.Add(materials[randomIndex + 1]);

        for (int i = 0; i < count; i++)
        {
            poolBalls.Add(temp[UnityEngine.Random.Range(0, temp.Count)]);
        }
    }


    void SpawnPool(int count)
    {
        for (int i = 0; i < count; i++)
        {
            SpawnPoolOne();
        }
    }

    /// <summary>
    /// The ring starts at scoreItemPrefab's scale times scale and grows by scale again; with 1.5 it
    /// goes from 1.5 to 2.25 times that base. It holds 0.35 alpha for 0.2 s, fades over 0.05 s and
    /// is destroyed.
    /// </summary>
    void ShowRing(Vector3 pos, float scale)
    {
        var ringItem = Instantiate(ringPrefab);
        ringItem.transform.parent = UI.transform;
        ringItem.transform.position = pos;
        ringItem.transform.localScale = scoreItemPrefab.transform.localScale * scale;

        LeanTween.scale(ringItem, ringItem.transform.localScale * scale, 0.25f).setEase(LeanTweenType.easeInSine);
        var ringColor = ringItem.GetComponent<Image>().color;
        ringColor.a = 0.35f;
        ringItem.GetComponent<Image>().color = ringColor;
        LeanTween.value(0.35f, 0f, 0.05f).setDelay(0.2f).setOnUpdate(value =>
        {
            var color = ringItem.GetComponent<Image>().color;
            color.a = value;
            ringItem.GetComponent<Image>().color = color;
        }).setOnComplete(() =>
        {
            Destroy(ringItem);
        });
    }

    /// <summary>
    /// A "+score" label faces the camera and rises 1.3 units over 0.8 s: 0.1 s fade-in, 0.6 s hold,
    /// 0.1 s fade-out, then it is destroyed.
    /// </summary>
    void ShowScoreItem(Vector3 pos, int score, float scale)
    {
        var scoreItem = Instantiate(scoreItemPrefab);
        scoreItem.transform.parent = UI.transform;
        scoreItem.GetComponent<Text>().text = "+" + score;
        scoreItem.transform.position = pos;
        scoreItem.transform.localScale = scoreItemPrefab.transform.localScale * scale;
        scoreItem.transform.rotation = Camera.main.transform.rotation;

        LeanTween.move(scoreItem, scoreItem.transform.position + Vector3.up * 1.3f, 0.8f).setEase(LeanTweenType.easeOutSine);
        LeanTween.value(0f, 1f, 0.1f).setOnUpdate(value =>
        {
            var color = scoreItem.GetComponent<Text>().color;
            color.a = value;
            scoreItem.GetComponent<Text>().color = color;
        }).setOnComplete(() =>
        {
            LeanTween.value(1f, 0f, 0.1f).setDelay(0.6f).setOnUpdate(value =>
            {
                var color = scoreItem.GetComponent<Text>().color;
                color.a = value;
                scoreItem.GetComponent<Text>().color = color;
            }).setOnComplete(() =>
            {
                Destroy(scoreItem);
            });
        });


    }

    /// <summary>
    /// Same timing as the score label but it rises 2 units and keeps the prefab's own text.
    /// </summary>
    void ShowGemItem(Vector3 pos, float scale)
    {
        var gemItem = Instantiate(gemItemPrefab);
        gemItem.transform.parent = UI.transform;
        gemItem.transform.position = pos;
        gemItem.transform.localScale = gemItemPrefab.transform.localScale * scale;
        gemItem.transform.rotation = Camera.main.transform.rotation;

        LeanTween.move(gemItem, gemItem.transform.position + Vector3.up * 2f, 0.8f).setEase(LeanTweenType.easeOutSine);
        LeanTween.value(0f, 1f, 0.1f).setOnUpdate(value =>
        {
            var color = gemItem.GetComponent<Text>().color;
            color.a = value;
            gemItem.GetComponent<Text>().color = color;
        }).setOnComplete(() =>
        {
            LeanTween.value(1f, 0f, 0.1f).setDelay(0.6f).setOnUpdate(value =>
            {
                var color = gemItem.GetComponent<Text>().color;
                color.a = value;
                gemItem.GetComponent<Text>().color = color;
            }).setOnComplete(() =>
            {
                Destroy(gemItem);
            });
        });
    }

    /// <summary>
    /// Direction is a random unit vector whose y is forced to 1.5 to 2.5 and renormalized, so
    /// particles fly mostly upward; each starts two of its own radii from pos, moves at 0.2 to 0.4
    /// of strength, and shrinks to nothing over 0.7 s before being destroyed.
    /// </summary>
    void BurstGemParticles(Vector3 pos, int count, float strengthFactor)
    {
        for (int i = 0; i < count; i++)
        {
            var randomQuat = Quaternion.Euler(UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f));
            var particle = Instantiate(gemParticle, pos, randomQuat);
            particle.transform.localScale = Vector3.one * scales[UnityEngine.Random.Range(0, scales.Length)] * 0.3f;

            var offset = UnityEngine.Random.onUnitSphere;
            offset.y = UnityEngine.Random.Range(1.5f, 2.5f);
            offset.Normalize();
            particle.transform.position = pos + offset * particle.transform.localScale.x * 2f;
            particle.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
            particle.GetComponent<Rigidbody>().velocity = offset * strength * UnityEngine.Random.Range(0.2f, 0.4f);

            LeanTween.scale(particle, Vector3.zero, 0.7f).setDelay(0).setEase(LeanTweenType.easeInOutSine).setOnComplete(() =>
            {
                Destroy(particle);
            });
        }
    }

    /// <summary>
    /// Visual-only copies of the ball prefab: the Ball component is removed and the collider
    /// disabled so they never merge or collide, and they shrink away over 0.7 s.
    /// </summary>
    void BurstParticles(Ball from, int count)
    {
        for (int i = 0; i < count; i++)
        {
            var randomBall = Instantiate(ball, from.transform.position, Quaternion.identity);
            Destroy(randomBall.GetComponent<Ball>());
            randomBall.transform.localScale = Vector3.one * scales[UnityEngine.Random.Range(0, scales.Length)] * 0.3f;
            // Assigning Renderer.material gives each piece its own material copy, so replacing the
            // texture here does not touch the shared ball material.
            randomBall.GetComponentInChildren<Renderer>().material = from.sharedMaterial;
            randomBall.GetComponentInChildren<Renderer>().material.SetTexture("_MainTex", defaultTexture);

            var offset = UnityEngine.Random.onUnitSphere;
            offset.y = UnityEngine.Random.Range(1.5f, 2.5f);
            offset.Normalize();
            randomBall.transform.position = from.transform.position + offset * randomBall.transform.localScale.x * 2f;
            randomBall.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
            randomBall.GetComponent<Rigidbody>().velocity = offset * strength * UnityEngine.Random.Range(0.2f, 0.4f);
            randomBall.GetComponent<SphereCollider>().enabled = false;
            LeanTween.scale(randomBall, Vector3.zero, 0.7f).setDelay(0).setEase(LeanTweenType.easeInOutSine).setOnComplete(() =>
            {
                Destroy(randomBall);
            });
        }
    }

    /// <summary>
    /// Plays the merge sound at normal pitch.
    /// </summary>
    public void OnPreExplode(Ball merged)
    {
        if (IsSoundsEnabled())
        {
            GetComponent<AudioSource>().clip = mergeSound;
            GetComponent<AudioSource>().pitch = 1f;
            GetComponent<AudioSource>().Play();
        }
    }

    float nextSoundsTime;

    /// <summary>
    /// Throttles collision sounds to at most one every 0.5 s; nextSoundsTime starts at 0, so the
    /// first collision always plays when sounds are on.
    /// </summary>
    public void OnCollision()
    {
        if (IsSoundsEnabled() && Time.time > nextSoundsTime)
        {
            GetComponent<AudioSource>().clip = mergeSound;
            GetComponent<AudioSource>().pitch = 0.7f;
            GetComponent<AudioSource>().Play();
            nextSoundsTime = Time.time + 0.5f;
        }
    }

    /// <summary>
    /// Shows 15 fragments, a "+1" label half the ball's height above its center, and a light camera
    /// shake.
    /// </summary>
    public void OnMerge(Ball merged)
    {
        BurstParticles(merged, 15);
        ShowScoreItem(merged.transform.position + Vector3.up * merged.transform.localScale.y * 0.5f, 1, 1.1f);
        ShakeCamera(false);

        if (IsSoundsEnabled())
        {
            GetComponent<AudioSource>().clip = mergeSound;
            GetComponent<AudioSource>().pitch = 1f;
            GetComponent<AudioSource>().Play();
        }
    }

    /// <summary>
    /// The best score is written to PlayerPrefs as soon as it is passed, so it persists even if the
    /// round never finishes.
    /// </summary>
    public void UpdateScore(int add)
    {
        score += add;
        int best = PlayerPrefs.GetInt("bestscore");
        if (score > best)
            PlayerPrefs.SetInt("bestscore", score);

        foreach (var item in currentScore)
            item.text = "" + score;

        foreach (var item in bestScore)
            item.text = "BEST " + PlayerPrefs.GetInt("bestscore");

        // Punches only for real gains and only when no punch is running; the captured scale is
        // restored on completion so overlapping calls cannot grow the label.
        if (add > 0 && updateScoreTweenId == -1)
        {
            var localScale = ingameScore.transform.localScale;
            updateScoreTweenId = LeanTween.scale(ingameScore.gameObject, localScale * 1.15f, 0.4f).setEase(LeanTweenType.punch).setOnComplete(() =>
            {
                ingameScore.gameObject.transform.localScale = localScale;
                updateScoreTweenId = -1;
            })
            .uniqueId;
        }
    }

 
    /// <summary>
    /// The 0.3 s delay lets the gray ball show before it explodes.
    /// </summary>
    IEnumerator RemoveBallDelayed(Ball ball2Remove)
    {
        yield return new WaitForSeconds(0.3f);

        RemoveBall(ball2Remove, false);
    }

    /// <summary>
    /// Sprays 7 small pieces flat around the ball; mergeAfter 100 s ahead keeps them from merging
    /// before they shrink away in 0.7 s.
    /// </summary>
    public void FailedBall(Ball failed)
    {
        for (int i = 0; i < 7; i++)
        {
            var randomBall = Instantiate(ball, failed.transform.position, Quaternion.identity);
            randomBall.GetComponent<Ball>().mergeAfter = Time.time + 100f;
            randomBall.transform.localScale = Vector3.one * scales[UnityEngine.Random.Range(0, scales.Length)] * 0.3f;
            randomBall.GetComponentInChildren<Renderer>().sharedMaterial = failed.sharedMaterial;

            var offset = UnityEngine.Random.onUnitSphere;
            offset.y = 0f;
            randomBall.transform.position = failed.transform.position + offset * randomBall.transform.localScale.x * 2f;
            randomBall.GetComponent<Rigidbody>().velocity = offset * strength * 0.1f;
            randomBall.GetComponent<SphereCollider>().enabled = false;
            LeanTween.scale(randomBall, Vector3.zero, 0.7f).setDelay(0).setEase(LeanTweenType.easeInOutSine).setOnComplete(() =>
            {
                Destroy(randomBall);
            });
        }

        failed.GetComponentInChildren<Renderer>().material = null;
        // Turning the ball gray matters later: RemoveBall spawns no replacement balls and gives no
        // score for gray balls.
        failed.GetComponentInChildren<Renderer>().sharedMaterial = grayMaterial;
        failed.stoned = true;
        failed.sharedMaterial = grayMaterial;
        failed.mergeAfter = Time.time + 0.5f;
        failed.CancelPulsing();
        failed.GetComponent<Rigidbody>().mass = 5f;
        StartCoroutine(RemoveBallDelayed(failed));

    }

    /// <summary>
    /// After the delay the badge slides to its end point and the running total resets.
    /// </summary>
    IEnumerator HideBallzBadge(float delay)
    {
        yield return new WaitForSeconds(delay);

        LeanTween.move(ballzBadge, ballzBadgeEndPoint.position, 0.2f).setEase(LeanTweenType.easeOutSine);
        ballzBadgeCounter = 0;
    }

    /// <summary>
    /// Running total shown on the badge while it stays out; it resets once the badge hides.
    /// </summary>
    int ballzBadgeCounter = 0;
    Coroutine ballzBadgeCoroutine;
    /// <summary>
    /// Each call restarts the 2 s hide timer; if the badge is nearer its start point than its end
    /// point it is already showing and the count is added, so two calls of 3 within 2 s show "balls
    /// +6".
    /// </summary>
    void ShowBallzBadge(int count)
    {
        if (ballzBadgeCoroutine != null)
        {
            StopCoroutine(ballzBadgeCoroutine);
            ballzBadgeCoroutine = null;
        }
        ballzBadgeCoroutine = StartCoroutine(HideBallzBadge(2f));

        LeanTween.cancel(ballzBadge);
        LeanTween.move(ballzBadge, ballzBadgeStartPoint.position, 0.2f).setEase(LeanTweenType.easeOutSine);
        if (Vector3.Distance(ballzBadge.transform.position, ballzBadgeStartPoint.position) < Vector3.Distance(ballzBadge.transform.position, ballzBadgeEndPoint.position))
        {
            ballzBadgeCounter += count;
        }
        else
        {
            ballzBadgeCounter = count;
        }
        ballzBadge.GetComponentInChildren<Text>().text = "balls +" + ballzBadgeCounter;
    }

    /// <summary>
    /// Replaces a removed ball with 20 pieces; for a colored ball during play the first 2 become
    /// real balls that keep its color, can merge after 0.5 s and are added to balls, while the
    /// other 18 shrink away.
    /// </summary>
    public void RemoveBall(Ball ball2Delete, bool special)
    {
        for (int i = 0; i < 20; i++)
        {
            // Gray balls and removals after the round ends (for example during Fail) never produce
            // replacement balls.
            bool respawn = ball2Delete.sharedMaterial != grayMaterial && (i == 0 || i == 1) && started;
            var randomBall = Instantiate(ball, ball2Delete.transform.position, Quaternion.identity);
            randomBall.GetComponent<Ball>().mergeAfter = respawn ? Time.time + 0.5f : Time.time + 100f;

            // Every piece gets the removed ball's previousSize, and the spacing below reads
            // localScale after this call.
            randomBall.GetComponent<Ball>().SetSize(ball2Delete.previousSize);

            if (respawn)
                randomBall.GetComponentInChildren<Renderer>().sharedMaterial = ball2Delete.sharedMaterial;
            else
            {
                // Decorative pieces get their own material copy so the default texture does not
                // leak into the shared material.
                randomBall.GetComponentInChildren<Renderer>().material = ball2Delete.sharedMaterial;
                randomBall.GetComponentInChildren<Renderer>().material.SetTexture("_MainTex", defaultTexture);
            }

            var offset = UnityEngine.Random.onUnitSphere;
            offset.y = 0f;
            randomBall.transform.position = ball2Delete.transform.position + offset * randomBall.transform.localScale.x * 1.5f;
            randomBall.GetComponent<Rigidbody>().velocity = offset * strength * 0.3f;

            if (!respawn)
            {
                LeanTween.scale(randomBall, Vector3.zero, 0.7f).setDelay(0).setEase(LeanTweenType.easeInOutSine).setOnComplete(() =>
                {
                    Destroy(randomBall);
                });
            }

            if (respawn)
            {
                balls.Add(randomBall);
            }
        }

        BurstParticles(ball2Delete, 15);

        if (ball2Delete.sharedMaterial != grayMaterial)
        {
            // Scores 5 during play and 1 otherwise, so the Fail cleanup of 6 colored balls adds 6.
            int add = !started ? 1 : 5;
            ShowScoreItem(ball2Delete.transform.position + Vector3.up * ball2Delete.transform.localScale.y * 0.5f, add, 1.2f);
            UpdateScore(add);

            ShowRing(ball2Delete.transform.position, 1.5f);

            if (started)
            {
                ShowBallItems(ball2Delete.transform.position, ball2Delete.color);

                if (hightlightTweenId == -1)
                {
                    hightlightImage.gameObject.SetActive(true);
                    hightlightImage.color = new Color(1f, 1f, 1f, 0f);
                    // Ping-pongs once from 0 up to 0.2 (0.3 for special) and back over 0.2 s; the
                    // id check skips a new flash while one is running.
                    hightlightTweenId = LeanTween.value(0f, special ? 0.3f : 0.2f, 0.1f).
                        setLoopPingPong(1).
                        setOnUpdate(value =>
                        {
                            var c = hightlightImage.color;
                            c.a = value;
                            hightlightImage.color = c;
                        }).
                        setOnComplete(() =>
                        {
                            hightlightTweenId = -1;
                            hightlightImage.gameObject.SetActive(false);
                        }).uniqueId;
                }
            }
        }

        Destroy(ball2Delete.gameObject);

        ShakeCamera(true);

        if (IsSoundsEnabled())
        {
            GetComponent<AudioSource>().clip = explodeSound;
            GetComponent<AudioSource>().pitch = 1.1f;
            GetComponent<AudioSource>().Play();
        }
    }

    /// <summary>
    /// Spawns three images tinted halfway between the ball color and the image's own color, bursts
    /// them 0.7 to 1.5 units outward, then flies them to the balls counter, where each one punches
    /// the counter and is destroyed.
    /// </summary>
    void ShowBallItems(Vector3 pos, Color color)
    {
        for (int i = 0; i < 3; i++)
        {
            var ballsItem = Instantiate(ballsItemPrefab);
            ballsItem.transform.parent = UI.transform;
            ballsItem.transform.position = pos;
            ballsItem.transform.localScale = ballsItemPrefab.transform.localScale;
            ballsItem.transform.rotation = Camera.main.transform.rotation;
            var c = ballsItem.GetComponent<Image>().color;
            ballsItem.GetComponent<Image>().color = Color.Lerp(color, c, 0.5f);

            var offset = UnityEngine.Random.onUnitSphere;
            offset.y = 0f;
            LeanTween.move(ballsItem, ballsItem.transform.position + offset.normalized * UnityEngine.Random.Range(0.7f, 1.5f), 0.5f)
                .setEase(LeanTweenType.easeOutSine)
                .setDelay(UnityEngine.Random.Range(0, 0.1f))
                .setOnComplete(() =>
                {

                    var duration = UnityEngine.Random.Range(0.4f, 0.5f);
                    LeanTween.move(ballsItem, ballsCounter.transform.position, duration)
                        .setEase(LeanTweenType.easeInSine)
                        .setOnComplete(() =>
                       {
                           Destroy(ballsItem);

                           LeanTween.cancel(ballsCounter.gameObject, true);
                           ballsCounter.transform.localScale = ballCounterInitScale;
                           LeanTween.scale(ballsCounter.gameObject, ballCounterInitScale * 1.6f, 0.4f).setEase(LeanTweenType.punch);
                        });

                    // The fade ends at the same moment the flight completes, so the null check
                    // covers frames after the item is destroyed.
                    LeanTween.value(1f, 0.2f, duration - 0.2f)
                    .setDelay(0.2f)
                    .setOnUpdate(value =>
                    {
                        if (ballsItem != null)
                        {
                            var fadeColor = ballsItem.GetComponent<Image>().color;
                            fadeColor.a = value;
                            ballsItem.GetComponent<Image>().color = fadeColor;
                        }
                    });
                });

            LeanTween.value(0f, 1f, 0.1f).setOnUpdate(value =>
            {
                var itemColor = ballsItem.GetComponent<Image>().color;
                itemColor.a = value;
                ballsItem.GetComponent<Image>().color = itemColor;
            });
        }
    }

    /// <summary>
    /// Does nothing when the queue is empty; otherwise it builds the next ball at 70% scale,
    /// kinematic with its collider off, and sends it along a random path.
    /// </summary>
    void PrepareNextBall()
    {
        if (poolBalls.Count == 0)
            return;

        readyObj = Instantiate(ball, spawnPoint.position, Quaternion.identity);
        readyObj.layer = LayerMask.NameToLayer("SpawnedBall");
        readyObj.transform.localScale = readyObj.transform.localScale * 0.7f;

        // A pending gray ball is dropped if the next entry is special.
        if (poolBalls[0] == allInOneMaterial)
        {
            failedBall = false;
        }

        // With one material left the gray ball is skipped, so the ball built from the final queued
        // entry is never gray.
        if (poolBalls.Count < 2)
        {
            failedBall = false;
        }

        if (failedBall)
        {
            // The queued material is still removed below, so a gray ball takes the place of a
            // colored one in the count.
            readyObj.GetComponentInChildren<Renderer>().sharedMaterial = grayMaterial;
            // mergeAfter 100000 s ahead keeps gray balls from merging.
            readyObj.GetComponent<Ball>().mergeAfter = Time.time + 100000f;
            failedBall = false;
        }
        else
        {
            readyObj.GetComponentInChildren<Renderer>().sharedMaterial = poolBalls[0];
            if (poolBalls[0] == allInOneMaterial)
            {
                readyObj.GetComponent<Ball>().MakeItSpecial(materials);
            }
        }

      readyObj.GetComponent<Rigidbody>().isKinematic = true;
        readyObj.GetComponent<SphereCollider>().enabled = false;

        poolBalls.RemoveAt(0);

        UpdateBallsCount();
        MoveWaypoints(UnityEngine.Random.value <= 0.5 ? waypoints : waypoints2, readyObj, 0);
    }

    /// <summary>
    /// Chains one tween per waypoint through its completion callback; readyObjReady is set only
    /// after the last leg finishes.
    /// </summary>
    void MoveWaypoints(Waypoint[] way, GameObject moveObj, int index)
    {
        LeanTween.move(moveObj, way[index].point.position, way[index].time).setEase(way[index].ease).setOnComplete(() =>
        {
            if (index + 1 < way.Length)
            {
                MoveWaypoints(way, moveObj, index + 1);
            }
            else
            {
                readyObjReady = true;
            }
        });
    }

    /// <summary>
    /// 0 means off and 1 means on; the fade callbacks test it so an old fade stops writing as soon
    /// as the state flips.
    /// </summary>
    int warning = 0;


    /// <summary>
    /// Fades the warning in over 0.3 s, then pulses the images between 1 and 0.5 alpha every 0.7 s
    /// until StopWarning.
    /// </summary>
    void StartWarning()
    {
        if (warning == 1)
            return;
        warning = 1;

        LeanTween.value(0f, 1f, 0.3f).setOnUpdate(value =>
        {
            if (warning == 1)
            {
                warningImages.GetComponent<CanvasGroup>().alpha = value;
                warningImagesNoAnim.GetComponent<CanvasGroup>().alpha = value;
                warningCounter.GetComponent<CanvasGroup>().alpha = value;
            }
        }).setOnComplete(() =>
        {
            if (warning == 1)
            {
                warningLoopId = LeanTween.value(1f, 0.5f, 0.7f).setOnUpdate(value =>
                {
                    warningImages.GetComponent<CanvasGroup>().alpha = value;
                }).setLoopPingPong().uniqueId;
            }
        });
    }

    /// <summary>
    /// Cancels the pulse and fades everything out from its current alpha; the counter color follows
    /// the same value, reaching the initial color at 0.
    /// </summary>
    void StopWarning()
    {
        if (warning == 0)
            return;
        warning = 0;
        LeanTween.cancel(warningLoopId);

        LeanTween.value(warningImages.GetComponent<CanvasGroup>().alpha, 0f, 0.3f).setOnUpdate(value =>
        {
            if (warning == 0)
            {
                warningImages.GetComponent<CanvasGroup>().alpha = value;
                warningImagesNoAnim.GetComponent<CanvasGroup>().alpha = value;
                warningCounter.GetComponent<CanvasGroup>().alpha = value;
                ballsCounter.color = Color.Lerp(ballsCounterInitialColor, warningColor, value);
            }
        });
    }

    /// <summary>
    /// Counts the queue plus the shot ball and the ready ball; with 3 queued and both present it
    /// shows 5, and after the shot it shows 4, which starts the warning during play. Update calls
    /// this every frame, and the guards in StartWarning and StopWarning keep the fades from
    /// restarting.
    /// </summary>
    void UpdateBallsCount()
    {
        var count = poolBalls.Count;
        if (obj != null)
            count++;
        if (readyObj != null)
            count++;

        warningImages.GetComponentInChildren<Text>().text = count + " balls left";
        if (count < 5 && started)
        {
            StartWarning();
        }
        else
        {
            StopWarning();
        }

        ballsCounter.text = count + "x";
    }

    /// <summary>
    /// Moves the ready ball into the shot slot; clearing readyObj lets Update prepare the next
    /// ball. The ball grows to full size while rising over 0.3 s, then its collider turns on,
    /// objReady is set and it settles onto the point over 1 s.
    /// </summary>
    void Spawn()
    {
        obj = readyObj;
        readyObj = null;
        readyObjReady = false;

        UpdateBallsCount();

        var point1 = point.position + Vector3.up * 0.4f;
        LeanTween.scale(obj, ball.transform.localScale, 0.3f).setEase(LeanTweenType.easeOutSine).setOnComplete(() =>
        {
            obj.GetComponent<Ball>().UpdateInitialScale();
        });
        LeanTween.move(obj, point1, 0.3f).setEase(LeanTweenType.easeOutSine).setOnComplete(() =>
        {

            obj.GetComponent<SphereCollider>().enabled = true;
            objReady = true;

            LeanTween.move(obj, point.position, 1f).setEase(LeanTweenType.easeOutElastic);
        });
    }

    IEnumerator SpawnDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);

        Spawn();
    }

    IEnumerator SpawnNew(GameObject spawned)
    {
        yield return new WaitForSeconds(2f);
    }

    /// <summary>
    /// Iterates a snapshot so changes to balls during the waits cannot break the loop; with started
    /// false each colored ball scores 1 and leaves no replacements. 8 balls take 0.8 s plus a final
    /// 0.5 s before the finish screen.
    /// </summary>
    IEnumerator Fail()
    {
        var balls2Delete = new List<GameObject>(balls);

        foreach (var ball in balls2Delete)
        {
            if (ball != null)
            {
                RemoveBall(ball.GetComponent<Ball>(), false);
                yield return new WaitForSeconds(0.1f);
            }
        }

        yield return new WaitForSeconds(0.5f);

        ShowFinishScreen();
    }

    /// <summary>
    /// Only hides the video panel on the finish screen.
    /// </summary>
    public void OnMoreGems()
    {
        finishScreenVideo.SetActive(false);
    }

    public void OnMoreGemsShop()
    {
        shopVideo.SetActive(false);
    }

    /// <summary>
    /// Starts at 0; OnContinuePlaying and OnNoThanks cancel the tween with this id and set it to
    /// -1.
    /// </summary>
    int continuePlayingId;
    /// <summary>
    /// Fades out the more-balls screen and dim over 0.1 s while bringing the score back, then
    /// deactivates the panels.
    /// </summary>
    public void OnContinuePlaying()
    {
        if (continuePlayingId != -1)
        {
            LeanTween.cancel(continuePlayingId);
            continuePlayingId = -1;
        }

        LeanTween.value(1f, 0f, 0.1f).setOnUpdate(value =>
        {
            moreBallsScreen.GetComponent<CanvasGroup>().alpha = value;
            ballsOverDim.GetComponent<CanvasGroup>().alpha = value;
            ingameScore.GetComponent<CanvasGroup>().alpha = 1f - value;
        }).setOnComplete(() =>
        {
            moreBallsScreen.SetActive(false);
            moreBallsCountdown.SetActive(false);
            moreBallsTexts.SetActive(false);
            moreBallsNoThanks.SetActive(false);
            ballsOverDim.SetActive(false);
        });
    }

    /// <summary>
    /// Returns at once when the id is -1, so repeated presses run ShowFinishBoard only once.
    /// </summary>
    public void OnNoThanks()
    {
        if (continuePlayingId == -1)
            return;

        if (continuePlayingId != -1)
        {
            LeanTween.cancel(continuePlayingId);
            continuePlayingId = -1;
        }

        ShowFinishBoard();
    }

    /// <summary>
    /// Fades out the more-balls overlay while Fail begins clearing the table in parallel.
    /// </summary>
    void ShowFinishBoard()
    {
        LeanTween.value(1f, 0f, 0.1f).setOnUpdate(value =>
        {
            moreBallsScreen.GetComponent<CanvasGroup>().alpha = value;
            ballsOverDim.GetComponent<CanvasGroup>().alpha = value;
            ingameScore.GetComponent<CanvasGroup>().alpha = 1f - value;
        }).setOnComplete(() =>
        {
            moreBallsScreen.SetActive(false);
            moreBallsCountdown.SetActive(false);
            moreBallsTexts.SetActive(false);
            moreBallsNoThanks.SetActive(false);
            ballsOverDim.SetActive(false);
        });

        StartCoroutine(Fail());
    }

    /// <summary>
    /// Mouse position at press; the aim is measured from it on drag and on release.
    /// </summary>
    Vector3 startPos;
    /// <summary>
    /// Only one aim line exists; DrawLine destroys the previous one and a shot removes the current
    /// one.
    /// </summary>
    GameObject line;

    Coroutine checkFailCoroutine;
    /// <summary>
    /// Waits a frame before each check so the ball just fired has its velocity, then polls until
    /// every tracked ball is slower than its own minVelocity; an empty list counts as stopped.
    /// </summary>
    IEnumerator CheckFail()
    {
        var allBallsStopped = false;
        while (!allBallsStopped)
        {
            yield return null;

            allBallsStopped = true;

            foreach (var ball in balls)
            {
                if (ball != null)
                    allBallsStopped &= ball.GetComponent<Rigidbody>().velocity.magnitude < ball.GetComponent<Ball>().minVelocity;
            }
        }

        // Ends the round only when nothing is left to shoot, the round is still running and the
        // more-balls screen is not already showing.
        if (poolBalls.Count == 0 && obj == null && readyObj == null && started && !moreBallsScreen.activeSelf)
        {
            // Cleared first so input stops and the later removals score 1 each without replacement
            // balls.
            started = false;
            StopWarning();
            ballsOver.SetActive(true);
            ballsOver.GetComponent<CanvasGroup>().alpha = 0f;
            ballsOverDim.SetActive(true);
            ballsOverDim.GetComponent<CanvasGroup>().alpha = 0f;
            moreBallsNoThanks.SetActive(false);
            moreBallsCountdown.SetActive(false);
            moreBallsTexts.SetActive(false);

            // The score fades over 0.3 s while the banner and dim fade in; the banner holds 0.7 s,
            // fades over 0.2 s, then ShowFinishBoard runs, about 1.2 s in all.
            LeanTween.value(1f, 0f, 0.3f).setOnUpdate(value =>
            {
                ingameScore.GetComponent<CanvasGroup>().alpha = value;
            });
            LeanTween.value(0f, 1f, 0.3f).setOnUpdate(value =>
            {
                ballsOver.GetComponent<CanvasGroup>().alpha = value;
                ballsOverDim.GetComponent<CanvasGroup>().alpha = value;
            }).setOnComplete(() =>
            {
                LeanTween.value(1f, 0f, 0.2f).setDelay(0.7f).setOnUpdate(value =>
                {
                    ballsOver.GetComponent<CanvasGroup>().alpha = value;
                }).setOnComplete(ShowFinishBoard);
            });
        }
    }

    /// <summary>
    /// Hides the in-game UI root and stages the finish screen: backdrop and scores fade in over 0.2
    /// s at once, buttons after 0.2 s, replay after 0.4 s, each activated by setOnStart when its
    /// delay ends.
    /// </summary>
    void ShowFinishScreen()
    {
        UI.SetActive(false);
        finishScreen.SetActive(true);
        finishScreenScores.SetActive(false);
        finishScreenButtons.SetActive(false);
        finishScreenVideo.SetActive(false);
        finishScreenReplay.SetActive(false);

        finishScreen.GetComponent<CanvasGroup>().alpha = 0f;
        LeanTween.value(1f, 0f, 0.1f).setOnUpdate(value =>
        {
            ingameScreen.GetComponent<CanvasGroup>().alpha = value;
        });

        LeanTween.value(0f, 1f, 0.2f).setOnUpdate(value =>
        {
            finishScreen.GetComponent<CanvasGroup>().alpha = value;
        });

        finishScreenScores.SetActive(true);
        finishScreenScores.GetComponent<CanvasGroup>().alpha = 0f;
        LeanTween.value(0f, 1f, 0.2f).setOnUpdate(value =>
        {
            finishScreenScores.GetComponent<CanvasGroup>().alpha = value;
        });

        LeanTween.value(0f, 1f, 0.2f).setDelay(0.2f).setOnStart(() =>
        {
            finishScreenButtons.SetActive(true);
            finishScreenButtons.GetComponent<CanvasGroup>().alpha = 0f;
        }).setOnUpdate(value =>
        {
            finishScreenButtons.GetComponent<CanvasGroup>().alpha = value;
        });

        LeanTween.value(0f, 1f, 0.2f).setDelay(0.4f).setOnStart(() =>
        {
            finishScreenReplay.SetActive(true);
            finishScreenReplay.GetComponent<CanvasGroup>().alpha = 0f;
        }).setOnUpdate(value =>
        {
            finishScreenReplay.GetComponent<CanvasGroup>().alpha = value;
        });

        back.gameObject.SetActive(true);
    }

    /// <summary>
    /// Draws one tapered segment from start to end, 0.1 wide at start and 0.01 at end, replacing
    /// any earlier line.
    /// </summary>
    void DrawLine(Vector3 start, Vector3 end, Color color)
    {
        GameObject myLine = new GameObject();
        myLine.transform.position = start;
        myLine.AddComponent<LineRenderer>();
        if (line != null)
            Destroy(line);
        line = myLine;
        LineRenderer lr = myLine.GetComponent<LineRenderer>();
        lr.material = lineMaterial;
        lr.SetColors(color, color);
        lr.SetWidth(0.1f, 0.01f);
        lr.SetPosition(0, start);
        lr.SetPosition(1, end);
    }

    /// <summary>
    /// After 0.5 s, Ball recomputes the object's mass.
    /// </summary>
    IEnumerator ReduceMass(GameObject obj)
    {
        yield return new WaitForSeconds(0.5f);
        obj.GetComponent<Ball>().UpdateMass();
    }

    /// <summary>
    /// Collecting a gem adds one to the stored gems and one random ball to the queue.
    /// </summary>
    public void OnGemCollected(Gem from)
    {
        BurstGemParticles(from.transform.position, 15, 1.5f);
        // Re-arms the gem countdown at 10 to 12 shots; a gem spawns on the shot that brings
        // nextGem to exactly 0.
        nextGem = UnityEngine.Random.Range(10, 13);
        var gems = PlayerPrefs.GetInt("gems");
        gems++;
        PlayerPrefs.SetInt("gems", gems);
        SpawnPool(1);

        ShowGemItem(from.transform.position, 1.5f);
        UpdateGemsCounter();
    }

    public void UpdateGemsCounter()
    {
        var gems = PlayerPrefs.GetInt("gems");
        foreach (var item in gemsCounter)
            item.text = "" + gems;
    }

    /// <summary>
    /// Runs every frame from Update; any exception, including a missing Settings instance, is
    /// caught and logged so Update carries on.
    /// </summary>
    public void UpdateShopAttention()
    {
        try
        {
            var canBuy = Settings.Instance.CanBuySomething();
            foreach (var item in shopAttention)
                item.SetActive(canBuy);
        }
        catch (Exception)
        {
            Debug.Log("Eror in upating shop items");
        }
    }

    /// <summary>
    /// After 1.5 s places a gem at a random spot with x in -2.9..2.9 and z in -2.5..3 and grows it
    /// uniformly from the prefab's x scale over 0.2 s; the null check covers a gem collected while
    /// growing.
    /// </summary>
    IEnumerator SpawnGem()
    {
        yield return new WaitForSeconds(1.5f);

        Vector3 pos = new Vector3(UnityEngine.Random.Range(-2.9f, 2.9f), 0, UnityEngine.Random.Range(-2.5f, 3f));
        var randomGem = Instantiate(gem, pos, Quaternion.identity);
        var scale = gem.transform.localScale.x;
        randomGem.transform.localScale = Vector3.zero;

        LeanTween.value(0f, 1f, 0.2f).setOnUpdate(value =>
        {
            if (randomGem != null)
            {
                randomGem.transform.localScale = Vector3.one * value * scale;
            }
        });

        BurstGemParticles(pos, 7, 0.7f);
    }

    /// <summary>
    /// Shop badges update even on menus and while paused; everything after the early return runs
    /// only during an unpaused round.
    /// </summary>
    void Update()
    {
        UpdateShopAttention();

        if (!started || pauseScreen.activeSelf)
        {
            return;
        }

        // Prunes in place, advancing i only when nothing was removed so no entry is skipped.
        for (var i = 0; i < balls.Count; )
        {
            if (balls[i] == null)
            {
                balls.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }

        // Promotion runs before preparation, so an arrived ball moves to the shot slot and the
        // next ball is prepared in the same frame.
        if (obj == null && readyObjReady)
        {
            Spawn();
        }

        if (!readyObjReady && readyObj == null)
        {
            PrepareNextBall();
        }

        // The T key shows the badge with +5, like ShowBallzBadge(5) but hiding after 1.5 s.
        if (Input.GetKeyDown(KeyCode.T))
        {
            if (ballzBadgeCoroutine != null)
            {
                StopCoroutine(ballzBadgeCoroutine);
                ballzBadgeCoroutine = null;
            }
            ballzBadgeCoroutine = StartCoroutine(HideBallzBadge(1.5f));

            LeanTween.cancel(ballzBadge);
            LeanTween.move(ballzBadge, ballzBadgeStartPoint.position, 0.2f).setEase(LeanTweenType.easeOutSine);
            if (Vector3.Distance(ballzBadge.transform.position, ballzBadgeStartPoint.position) < Vector3.Distance(ballzBadge.transform.position, ballzBadgeEndPoint.position))
            {
                ballzBadgeCounter += 5;
            }
            else
            {
                ballzBadgeCounter = 5;
            }
            ballzBadge.GetComponentInChildren<Text>().text = "balls +" + ballzBadgeCounter;
        }

        UpdateGemsCounter();
        UpdateBallsCount();

        // Pointer input is read only while the EventSystem has no selected object, so presses
        // aimed at UI do not aim the ball.
        if (EventSystem.current.currentSelectedGameObject == null)
        {

            if (Input.GetMouseButtonDown(0))
            {
                startPos = Input.mousePosition;
                // Aiming can start while the next ball is still travelling; only a release with
                // objReady fires.
                if (objReady || readyObj != null)
                {
                    StopTutorial();

                    arrow.SetActive(true); 
                    var failRotationMode = false;

                    if (obj != null)
                    {
                        failRotationMode = obj.GetComponent<Ball>().sharedMaterial == grayMaterial;
                    }
                    else if (readyObj != null)
                    {
                        failRotationMode = readyObj.GetComponent<Ball>().sharedMaterial == grayMaterial;
                    }

                    // A gray ball swaps the arrow to the fail color and shows the tinted
                    // background at up to 0.15 alpha.
                    var arrowColor = failRotationMode ? arrowFailColor : arrowInitialColor;
                    arrowColor.a = 0;
                    arrow.GetComponent<Image>().color = arrowColor;
                    failBackground.SetActive(failRotationMode);

                    var failImageColor = failBackground.GetComponent<Image>().color;
                    failImageColor.a = 0f;

                    // The arrow fades up to the alpha of arrowInitialColor even when the fail
                    // color is in use.
                    LeanTween.value(0f, arrowInitialColor.a, 0.1f).setOnUpdate(value =>
                    {
                        arrowColor.a = value;
                        arrow.GetComponent<Image>().color = arrowColor;
                    });

                    LeanTween.value(0f, 0.15f, 0.3f).setOnUpdate(value =>
                    {
                        failImageColor.a = value;
                        failBackground.GetComponent<Image>().color = failImageColor;
                    });
                }
            }

            if (Input.GetMouseButton(0))
            {
                if (objReady || readyObj != null)
                {
                    // Horizontal drag as a fraction of screen width, where a quarter of the width
                    // saturates the aim. The clamp maps it to 0..1 and Lerp maps that to -85..85
                    // degrees. For example, dragging left by 12.5% of the width gives 0.125 / 0.25
                    // = 0.5, then aim 0.75, then 42.5 degrees. No drag aims straight along
                    // Vector3.forward.
                    var xDistance = (startPos.x - Input.mousePosition.x) / Screen.width;

                    var aim = Mathf.Clamp(xDistance / 0.25f, -1f, 1f) * 0.5f + 0.5f;

                    var angle = Mathf.Lerp(-85, 85, aim);
                    // The yaw is applied about world up before the stored base rotation, so zero
                    // drag restores the original spot.
                    spot.transform.rotation = Quaternion.AngleAxis(angle, Vector3.up) * spotInitialRotation;
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                // Every release hides the arrow and fades out the fail background, whether or not
                // a shot is fired.
                arrow.SetActive(false);

                if (failBackground.activeSelf)
                {
                    var failImageColor = failBackground.GetComponent<Image>().color;
                    LeanTween.value(failImageColor.a, 0f, 0.1f).setOnUpdate(value =>
                    {
                        failImageColor.a = value;
                        failBackground.GetComponent<Image>().color = failImageColor;
                    }).setOnComplete(() =>
                    {
                        failBackground.SetActive(false);
                    });
                }

                // A release before the ball has settled only hides the arrow; no shot is fired.
                if (objReady)
                {
                    shotMade = true;
                    StopTutorial();

                    if (line != null)
                        Destroy(line);

                    // Cancelling the settle tween hands the ball to physics without the tween
                    // pulling it back.
                    LeanTween.cancel(obj);

                    var xDistance = (startPos.x - Input.mousePosition.x) / Screen.width;
                    var aim = Mathf.Clamp(xDistance / 0.25f, -1f, 1f) * 0.5f + 0.5f;
                    var angle = Mathf.Lerp(-85, 85, aim);
                    // Same mapping as the drag; a release with no drag fires straight along
                    // Vector3.forward at strength.
                    var forward = Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward;
                    obj.GetComponent<Rigidbody>().isKinematic = false;
                    obj.GetComponent<Rigidbody>().velocity = forward.normalized * strength;

                    // Gray shots fly 20% faster and are marked shouldStone; only colored shots may
                    // collect gems.
                    if (obj.GetComponent<Ball>().sharedMaterial == grayMaterial)
                    {
                        obj.GetComponent<Ball>().shouldStone = true;
                        obj.GetComponent<Rigidbody>().velocity = forward.normalized * strength * 1.2f;
                    }
                    else
                    {
                        obj.GetComponent<Ball>().canCollectGem = true;
                    }

                    // The trail's start width is 70% of the ball's scale and it lasts 0.1 s.
                    var trail = obj.AddComponent<TrailRenderer>();
                    trail.material = trailMaterial;
                    trail.startWidth = obj.transform.localScale.x * 0.7f;
                    trail.endWidth = 0;
                    trail.time = 0.1f;

                    BurstParticles(obj.GetComponent<Ball>(), 10);

                    // Tracked from now on so CheckFail waits for this ball and Fail can clear it.
                    balls.Add(obj);

                    StartCoroutine(SpawnNew(obj));

                    obj = null;
                    objReady = false;
                    // Promotes an already arrived ready ball right away instead of waiting for the
                    // next frame.
                    if (obj == null && readyObjReady)
                    {
                        Spawn();
                    }

                    // Sets the flag once the countdown drops below 0; starting at 6 that is the
                    // 7th shot, after which the countdown re-arms at 6 to 9.
                    nextFailBall--;
                    if (nextFailBall < 0)
                    {
                        failedBall = true;
                        nextFailBall = UnityEngine.Random.Range(6, 10);
                    }

                    // Starting at 5, the gem appears 1.5 s after the 5th shot.
                    nextGem--;
                    if (nextGem == 0)
                    {
                        StartCoroutine(SpawnGem());
                    }

                    // Only the latest shot's check keeps running, so the round ends against the
                    // final state of the table.
                    if (checkFailCoroutine != null)
                    {
                        StopCoroutine(checkFailCoroutine);
                    }
                    checkFailCoroutine = StartCoroutine(CheckFail());
                }
             }
        }
    }



    [SerializeField]
    private GameObject levelSelectionPanel;
    [SerializeField]
    private GameObject levelCompletePanel;

    [SerializeField]
    private Text goalText;               

    /// <summary>
    /// ballsPotted counts pots of any non-target type and specificBallPotted counts the target
    /// type; the remaining fields feed the goal text.
    /// </summary>
    private int ballsPotted;                    
    private int specificBallPotted;             
    private int remainingBallsToPot;           
    private int remainingSpecificBallsToPot;   

    /// <summary>
    /// Static so it survives the scene reload used by OnRestart and NextLevel.
    /// </summary>
    private static int levelNumber;     
    /// <summary>
    /// Target type for specific-ball goals; None on levels where any ball counts.
    /// </summary>
    private ballType materialOfBallToPot;

    [SerializeField]
    private HurdlesParent hurdlesParent;

    public void LevelSelectionPanel()
    {
        levelSelectionPanel.SetActive(true);

    }


    /// <summary>
    /// Stores the level, hides the selection panel, and sets the goal text, queue size, target type
    /// and any hurdle for levels 1 to 20; any other number sets only a None target, so maxBallsCnt
    /// keeps its current value.
    /// </summary>
    private void LevelSettings(int levelNumber)
    {
        // Qualified with the class name because the parameter shadows the static field.
        BallController.levelNumber = levelNumber;
        levelSelectionPanel.SetActive(false);
        switch (BallController.levelNumber)
        {
            case 1:
                remainingBallsToPot = 5;
                goalText.text = "Pot " + remainingBallsToPot + " balls";
                maxBallsCnt = 10;
                materialOfBallToPot = ballType.None;
                break;

            case 2:
                remainingBallsToPot = 10;
                goalText.text = "Pot " + remainingBallsToPot + " balls";
                maxBallsCnt = 15;
                materialOfBallToPot = ballType.None;
                break;

            case 3:
                remainingBallsToPot = 15;
                goalText.text = "Pot " + remainingBallsToPot + " balls";
                maxBallsCnt = 20;
                materialOfBallToPot = ballType.None;
                break;
                
            case 4:
                remainingBallsToPot = 20;
                goalText.text = "Pot " + remainingBallsToPot + " balls";
                maxBallsCnt = 20;
                materialOfBallToPot = ballType.None;
                break;

            case 5:
                remainingSpecificBallsToPot = 5;
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Yellow balls";
                maxBallsCnt = 20;
                materialOfBallToPot = ballType.Yellow;
                break;

            case 6:
                remainingSpecificBallsToPot = 5;
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Red balls";
                maxBallsCnt = 20;
                materialOfBallToPot = ballType.Red;
                break;

            case 7:
                remainingSpecificBallsToPot = 7;
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Green balls";
                maxBallsCnt = 20;
                materialOfBallToPot = ballType.Green;
                break;

            case 8:
                remainingSpecificBallsToPot = 2;
                remainingBallsToPot = 3;
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Purple balls and " + remainingBallsToPot + " any other balls";
                maxBallsCnt = 20;
                materialOfBallToPot = ballType.Purple;
                break;

            case 9:
                remainingSpecificBallsToPot = 3;
                remainingBallsToPot = 5;
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Yellow balls and "+ remainingBallsToPot + " any other balls";
                maxBallsCnt = 20;
                materialOfBallToPot = ballType.Yellow;
                break;

            case 10:
                remainingSpecificBallsToPot = 5;
                remainingBallsToPot = 5;
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Green balls and " + remainingBallsToPot + " any other balls";
                maxBallsCnt = 20;
                materialOfBallToPot = ballType.Green;
                break;

            case 11:                            //Hurdle level
                remainingBallsToPot = 5;
                goalText.text = "Pot " + remainingBallsToPot + " balls";
                maxBallsCnt = 20;
                // Hurdle index is the level number minus 11, so levels 11 to 20 use hurdles 0 to
                // 9.
                hurdlesParent.ActiveHurdle(0, true);
                break;

            case 12:                            //Hurdle level
                remainingSpecificBallsToPot = 2;
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Yellow balls";
                maxBallsCnt = 20;
                hurdlesParent.ActiveHurdle(1, true);
                materialOfBallToPot = ballType.Yellow;
                break;

            case 13:
                remainingSpecificBallsToPot = 3;
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Green balls";
                maxBallsCnt = 20;
                hurdlesParent.ActiveHurdle(2, true);
                materialOfBallToPot = ballType.Green;
                break;

            case 14:                            //Hurdle level
                remainingSpecificBallsToPot = 3;
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Purple balls";
                maxBallsCnt = 20;
                hurdlesParent.ActiveHurdle(3, true);
                materialOfBallToPot = ballType.Purple;
                break;

            case 15:
                remainingBallsToPot = 5;
                goalText.text = "Pot " + remainingBallsToPot + " balls";
                maxBallsCnt = 20;
                materialOfBallToPot = ballType.None;
                hurdlesParent.ActiveHurdle(4, true);
                break;

            case 16:
                remainingBallsToPot = 5;
                goalText.text = "Pot " + remainingBallsToPot + " balls";
                maxBallsCnt = 20;
                materialOfBallToPot = ballType.None;
                hurdlesParent.ActiveHurdle(5, true);
                break;

            case 17:
                remainingSpecificBallsToPot = 3;
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Green";
                maxBallsCnt = 20;
                materialOfBallToPot = ballType.Green;
                hurdlesParent.ActiveHurdle(6, true);
                break;

            case 18:
                remainingBallsToPot = 5;
                goalText.text = "Pot " + remainingBallsToPot + " balls";
                maxBallsCnt = 20;
                materialOfBallToPot = ballType.None;
                hurdlesParent.ActiveHurdle(7, true);
                break;

            case 19:
                remainingBallsToPot = 5;
                goalText.text = "Pot " + remainingBallsToPot + " balls";
                maxBallsCnt = 20;
                materialOfBallToPot = ballType.None;
                hurdlesParent.ActiveHurdle(8, true);
                break;

            case 20:
                remainingSpecificBallsToPot = 2;
                remainingBallsToPot = 3;
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Yellow balls and " + remainingBallsToPot + " any other balls";
                maxBallsCnt = 20;
                materialOfBallToPot = ballType.Yellow;
                hurdlesParent.ActiveHurdle(9, true);
                break;

            default:
                materialOfBallToPot = ballType.None;
                break;
        }
    }

    /// <summary>
    /// Counts a pot toward the target type when it matches, otherwise toward the any-ball total,
    /// then updates the goal text and shows the complete panel once the level's thresholds are met.
    /// </summary>
    public void BallPot(ballType materialOfBall)
    {

        if (poolBalls.Count + 2 <= 0)
        {
            return;
        }

        if (materialOfBall.Equals(materialOfBallToPot))
        {
            specificBallPotted += 1;
            remainingSpecificBallsToPot -= 1;
        }
        else
        {
            ballsPotted += 1;
            remainingBallsToPot -= 1;
        }

        // Thresholds match the totals set in LevelSettings; level 9, for example, completes once 3
        // yellow and 5 other balls are potted.
        switch (levelNumber)
        {
            case 1:
                goalText.text = "Pot " + remainingBallsToPot + " balls";
                if (ballsPotted >= 5)
                    levelCompletePanel.SetActive(true);
                break;

            case 2:
                goalText.text = "Pot " + remainingBallsToPot + " balls";
                if (ballsPotted >= 10)
                    levelCompletePanel.SetActive(true);
                break;

            case 3:
                goalText.text = "Pot " + remainingBallsToPot + " balls";
                if (ballsPotted >= 15)
                    levelCompletePanel.SetActive(true);
                break;

            case 4:
                goalText.text = "Pot " + remainingBallsToPot + " balls";
                if (ballsPotted >= 20)
                    levelCompletePanel.SetActive(true);
                break;

            case 5:
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Yellow balls";
                if (specificBallPotted >= 5)
                    levelCompletePanel.SetActive(true);
                break;

            case 6:
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Red balls";
                if (specificBallPotted >= 5)
                    levelCompletePanel.SetActive(true);
                break;

            case 7:
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Green balls";
                if (specificBallPotted >= 7)
                    levelCompletePanel.SetActive(true);
                break;

            case 8:
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Purple balls and " + remainingBallsToPot + " any other balls";
                if (specificBallPotted >= 2 && ballsPotted >= 3)
                    levelCompletePanel.SetActive(true);
                break;

            case 9:
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Yellow balls and " + remainingBallsToPot + " any other balls";
                if (specificBallPotted >= 3 && ballsPotted >= 5)
                    levelCompletePanel.SetActive(true);
                break;

            case 10:
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Green balls and " + remainingBallsToPot + " any other balls";
                if (specificBallPotted >= 5 && ballsPotted >= 5)
                    levelCompletePanel.SetActive(true);
                break;

            case 11:                    
                goalText.text = "Pot " + remainingBallsToPot + " balls";    //Hurdle level
                if (ballsPotted >= 5)
                    levelCompletePanel.SetActive(true);
                break;

            case 12:                           //Hurdle level
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Yellow balls";
                if (specificBallPotted >= 2)
                    levelCompletePanel.SetActive(true);
                break;

            case 13:
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Green balls";
                if (specificBallPotted >= 3)
                    levelCompletePanel.SetActive(true);
                break;

            case 14:                           //Hurdle level
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Purple balls";
                if (specificBallPotted >= 3)
                    levelCompletePanel.SetActive(true);
                break;

            case 15:
                goalText.text = "Pot " + remainingBallsToPot + " balls";
                if (ballsPotted >= 5)
                    levelCompletePanel.SetActive(true);
                break;

            case 16:
                goalText.text = "Pot " + remainingBallsToPot + " balls";
                if (ballsPotted >= 5)
                    levelCompletePanel.SetActive(true);
                break;

            case 17:
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Green";
                if (specificBallPotted >= 3)
                    levelCompletePanel.SetActive(true);
                break;

            case 18:
                goalText.text = "Pot " + remainingBallsToPot + " balls";
                if (ballsPotted >= 5)
                    levelCompletePanel.SetActive(true);
                break;

            case 19:
                goalText.text = "Pot " + remainingBallsToPot + " balls";
                if (ballsPotted >= 5)
                    levelCompletePanel.SetActive(true);
                break;

            case 20:
                goalText.text = "Pot " + remainingSpecificBallsToPot + " Yellow balls and " + remainingBallsToPot + " any other balls";
                if (ballsPotted >= 3 && specificBallPotted >= 2)
                    levelCompletePanel.SetActive(true);
                break;
        }

        // On levels 1 to 20 an interstitial is shown after every pot whenever one is loaded.
        if(levelNumber >= 1 && levelNumber <= 20)
        {
            if (AdsManager.instance.interstitial.IsLoaded())
            {
                AdsManager.instance.interstitial.Show();
            }
        }
    }

    /// <summary>
    /// Advances the static level, then OnRestart reloads the scene, and Start calls OnPlay with the
    /// new number.
    /// </summary>
    public void NextLevel()
    {
        levelNumber += 1;

        OnRestart();
    }

}

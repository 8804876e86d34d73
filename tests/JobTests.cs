/*
 * Plays the game end to end through the static Game helpers, with one test per player-facing job.
 * Each test starts the scene with Begin or Play and drives it with text commands passed to Run,
 * such as clicks, waits, keys and shots, plus the Hold and ShootAt aiming helpers. It then reads
 * the result back from named scene objects, UI texts, PlayerPrefs and captured log output. The
 * waits give animations, spawns and physics time to settle, so their lengths set how long each
 * effect may take. Several tests grant currency by writing the "gems" PlayerPrefs key directly.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;

/// <summary>
/// One test a job of shared/jobs.md, played through the example's scene and commands.
/// </summary>
public class JobTests
{
    [Fact]
    public void Start_OpensOnPregameWithPulsingPlayButtonSoundsAndBanner()
    {
        // Output captures the log text written while Begin runs, and the banner ad message must
        // appear in it.
        var output = Output(() => Begin());
        var button = Scene0.Named["playButton2Scale"].transform;
        // The button's scale is read before the wait, so the later check shows that it grew during
        // the pulse.
        var scale = button.localScale.x;
        Run("wait 0.2");

        Assert.Contains("Banner ad banner shows", output);
        Assert.True(Up("pregameScreen"));
        Assert.False(Up("ingameScreen"));
        Assert.True(button.localScale.x > scale);
        // Sounds start on: both on-state objects are shown and both off-state objects are hidden.
        Assert.True(Up("soundsOnButton") && Up("soundsOnText"));
        Assert.False(Up("soundsOffButton") || Up("soundsOffText"));
    }

    [Fact]
    public void PlayLevel_SetsGoalPoolTableBallsPathTextureTutorialAndInterstitial()
    {
        Begin();
        Run("click LevelSelectionPanel");
        Assert.True(Up("levelSelectionPanel"));

        // Level 1 is picked from the selection panel, and the interstitial message must be logged
        // during this click and short wait.
        var output = Output(() => Run("click OnPlay 1", "wait 0.3"));
        Assert.Contains("Interstitial ad interstitial shows", output);
        Assert.False(Up("levelSelectionPanel") || Up("pregameScreen"));
        // Level 1 asks for five pots and gives ten balls, and later tests count from these
        // numbers.
        Assert.Equal("Pot 5 balls", Text("goalText"));
        Assert.Equal("10x", Text("ballsCounter"));
        Assert.True(Up("Tutorial"));
        // The table's colour must equal one of the presets' table colours, so the table is tinted
        // from that list.
        Assert.Contains(Controller.presets, preset => preset.tableColor.Equals(Controller.table[0].GetComponent<Renderer>().sharedMaterial.GetColor("_Color")));
        var texture = Settings.Instance.items[0].texture;
        // Every ball material must hold the texture of the first settings item.
        Assert.All(Controller.materials, material => Assert.Same(texture, material.GetTexture("_MainTex")));

        // Together with the earlier 0.3 s this makes two seconds. By then the start balls must sit
        // on the start points at half scale, and the cue ball must sit on the shooting point.
        Run("wait 1.7");
        Assert.Equal(Controller.startBallsCount, Balls.Count);
        Assert.True(Balls.TrueForAll(ball => Array.Exists(Controller.startPoints, point => Vector3.Distance(point.position, ball.transform.position) < 0.01f)));
        Assert.True(Balls.TrueForAll(ball => Math.Abs(ball.transform.localScale.x - 0.5f) < 0.01f));
        Assert.True(Vector3.Distance(Controller.point.position, Cue.transform.position) < 0.01f);
    }

    [Fact]
    public void AimAndShoot_ArrowShowsBallLeavesAtAimedAngleAndNextBallComes()
    {
        // Hold(true) with no offset is only a press, and the arrow must appear on the press alone.
        Play(1);
        var cue = Cue;
        Hold(true);
        Assert.True(Controller.arrow.activeSelf);

        // A drag to the left by an eighth of the width aims 42.5 degrees to the right.
        Hold(true, -0.125f);
        Hold(false, -0.125f);

        // The velocity is read from the cue ball kept before the shot, because Cue later names the
        // next ball.
        var velocity = cue.GetComponent<Rigidbody>().velocity;
        Assert.False(Controller.arrow.activeSelf);
        // Atan2(x, z) gives the heading measured from the forward z axis, in degrees, checked to
        // one decimal place.
        Assert.Equal(42.5, Math.Atan2(velocity.x, velocity.z) * 180 / Math.PI, 1);
        // One shot takes one ball, so ten becomes nine.
        Assert.Equal("9x", Text("ballsCounter"));
        // Within a second a new cue ball must replace the shot one at the shooting point.
        Run("wait 1");
        Assert.NotSame(cue, Cue);
        Assert.True(Vector3.Distance(Controller.point.position, Cue.transform.position) < 0.01f);
    }

    [Fact]
    public void Merge_SameMaterialBallsExplodeIntoTwoLivePiecesAndScoreFive()
    {
        Play(1, 4);
        var material = Cue.GetComponent<Ball>().sharedMaterial;
        // Picking the nearest ball of the cue's material keeps the shot path to it short.
        var target = Nearest(ball => ball.sharedMaterial == material);
        var sameBefore = Balls.FindAll(ball => ball.GetComponent<Ball>().sharedMaterial == material).Count;
        ShootAt(target.transform.position);
        Run("wait 1.2");

        // Unity overloads == for objects, so a destroyed target compares equal to null.
        Assert.True(target == null);
        // One merge scores five, and the best score shown must follow it.
        Assert.Equal("5", Text("currentScore"));
        Assert.Equal("BEST 5", Text("bestScore"));
        // The cue ball and the one it hit go, and two live pieces of their material come.
        Assert.Equal(sameBefore + 1, Balls.FindAll(ball => ball != null && ball.GetComponent<Ball>().sharedMaterial == material).Count);

        // A ball of that material just past the target meets the cue ball while it bursts; the
        // burst still ends with no error.
        Play(1, 4);
        material = Cue.GetComponent<Ball>().sharedMaterial;
        target = Nearest(ball => ball.sharedMaterial == material);
        // The third ball is placed 0.6 units beyond the target along the shot line, where the cue
        // ball goes while the burst runs.
        var past = target.transform.position + (target.transform.position - Cue.transform.position).normalized * 0.6f;
        var third = UnityEngine.Object.Instantiate(Controller.ball, past, Quaternion.identity);
        third.GetComponentInChildren<Renderer>().sharedMaterial = material;
        ShootAt(target.transform.position);
        // Only the absence of "Exception" in the log is checked, so the outcome of the three-way
        // meeting is left open.
        Assert.DoesNotContain("Exception", Output(() => Run("wait 1.2")));
    }

    [Fact]
    public void DifferentColours_BounceWithoutMergingAndSoundOnAHardHit()
    {
        Play(1, 4);
        var material = Cue.GetComponent<Ball>().sharedMaterial;
        // The target is the nearest ball whose material differs from the cue's.
        var target = Nearest(ball => ball.sharedMaterial != material);
        var start = target.transform.position;
        ShootAt(start);
        Run("wait 1");

        Assert.True(target != null);
        // The target must move more than 0.3 units, which shows it was struck, while the score
        // stays at zero.
        Assert.True(Vector3.Distance(start, target.transform.position) > 0.3f);
        Assert.Equal("0", Text("currentScore"));
        // The hard hit plays the merge clip at pitch 0.7 on the controller's AudioSource.
        Assert.Equal(Controller.mergeSound, Controller.GetComponent<AudioSource>().clip);
        Assert.Equal(0.7f, Controller.GetComponent<AudioSource>().pitch);
    }

    [Fact]
    public void GrayBall_LeavesFasterTurnsTheBallItHitsGrayAndBothGo()
    {
        Play(1, 3);
        // ShootUntil spends shots until the cue ball has the given material and reports whether
        // that happened.
        Assert.True(ShootUntil(ball => ball.sharedMaterial == Controller.grayMaterial));
        var gray = Cue;
        var target = Nearest(ball => ball.sharedMaterial != Controller.grayMaterial);

        Hold(true);
        // While a gray ball is aimed, the fail background shows and the arrow's red channel takes
        // the fail colour.
        Assert.True(Controller.failBackground.activeSelf);
        Assert.Equal(Controller.arrowFailColor.r, Controller.arrow.GetComponent<Image>().color.r);
        // The angle to the target is turned into a drag measured in screen widths, which is the
        // unit Hold takes.
        var widths = Widths(AngleTo(target.transform.position));
        Hold(true, widths);
        Hold(false, widths);
        // A gray ball leaves at 1.2 times the normal strength, checked to two decimal places.
        Assert.Equal(Controller.strength * 1.2f, gray.GetComponent<Rigidbody>().velocity.magnitude, 2);

        Run("wait 1.2");
        // Both the gray ball and the ball it hit must be destroyed, and no score is given.
        Assert.True(gray == null);
        Assert.True(target == null);
        Assert.Equal("0", Text("currentScore"));
    }

    [Fact]
    public void Gem_GrowsAfterFiveToSevenShotsAndAFastColouredShotCollectsIt()
    {
        Play(1, 2);
        int shots = 0;
        // The loop stops at eight shots so the test ends even if no gem appears, and the range
        // check that follows reports that case.
        while (UnityEngine.Object.FindObjectOfType<Gem>() == null && shots < 8)
        {
            // The same Shot(-60) is fired each time, with two seconds to settle.
            Run(Shot(-60), "wait 2");
            shots++;
        }
        var gem = UnityEngine.Object.FindObjectOfType<Gem>();
        // The gem must appear after the fifth, sixth or seventh shot.
        Assert.InRange(shots, 5, 7);
        // The collecting shot must be coloured, so gray cue balls are shot away first.
        Assert.True(ShootUntil(ball => ball.sharedMaterial != Controller.grayMaterial));
        // The counter is read after ShootUntil, so the shots spent there are not compared.
        var count = Text("ballsCounter");

        ShootAt(gem.transform.position);
        Run("wait 1");
        Assert.True(gem == null);
        Assert.Equal("1", Text("gemsCounter"));
        // The balls counter must read the same after the collecting shot as before it.
        Assert.Equal(count, Text("ballsCounter"));
    }

    [Fact]
    public void BuyBall_TakesGemsAndAddsABallAtMostMaxAdditionalBallsTimes()
    {
        Play(1);
        // With no gems granted yet, the press adds nothing and the count stays at ten.
        Run("click OnMoreBallsPressed");
        Assert.Equal("10x", Text("ballsCounter"));

        // Seven gems and six presses: five buys at one gem each reach 15 balls and leave 2 gems.
        // The sixth press adds nothing even though gems remain.
        PlayerPrefs.SetInt("gems", 7);
        for (int i = 0; i < 6; i++)
            Run("click OnMoreBallsPressed");
        Assert.Equal("15x", Text("ballsCounter"));
        Assert.Equal("2", Text("gemsCounter"));
    }

    [Fact]
    public void FewBalls_WarningShowsUnderFiveAndFadesAtFive()
    {
        Play(1);
        // Six shots take ten balls down to four, which is below five.
        for (int i = 0; i < 6; i++)
            Run(Shot(-60), "wait 1");
        Assert.Equal("4x", Text("ballsCounter"));
        Assert.Equal("4 balls left", Text("warningImages"));
        // The warning counter's alpha is fully up while four balls are left.
        Assert.True(Alpha("warningCounter") > 0.99f);

        PlayerPrefs.SetInt("gems", 1);
        // One gem buys one ball, reaching five, and within half a second the warning has faded
        // out.
        Run("click OnMoreBallsPressed", "wait 0.5");
        Assert.Equal("5x", Text("ballsCounter"));
        Assert.True(Alpha("warningCounter") < 0.01f);
    }

    [Fact]
    public void RoundEnd_BallsOverThenTheBallsExplodeAndTheFinishScreenShowsTheScore()
    {
        Play(1);
        // Shots continue until the counter reads 0x, with fifteen as an upper bound on the loop.
        for (int i = 0; i < 15 && Text("ballsCounter") != "0x"; i++)
            Run(Shot(-60), "wait 2");
        Run("wait 0.5");
        // Half a second after the last shot, the balls-over notice is up but the finish screen is
        // not yet shown.
        Assert.True(Up("ballsOver"));
        Assert.False(Up("finishScreen"));

        // Within four more seconds every remaining ball is destroyed and the finish screen
        // appears.
        Run("wait 4");
        Assert.True(Up("finishScreen"));
        Assert.True(Balls.TrueForAll(ball => ball == null));
        var score = int.Parse(Text("finishScore"));
        // The final score is at least the start ball count, and the best score shown must equal
        // it.
        Assert.True(score >= Controller.startBallsCount);
        Assert.Equal("BEST " + score, Text("bestScore"));
    }

    [Fact]
    public void LevelGoals_PottedBallsCountDownToLevelCompleteAndNextLevelPlays()
    {
        Play(1);
        // Shooting at (3, 0, 0.25) pots the cue ball, and the same point is used in the rule
        // tests.
        var pocket = new Vector3(3f, 0f, 0.25f);
        // The goal text counts down from five, one per pot, and the complete panel stays hidden
        // until the last pot.
        for (int pots = 5; pots > 0; pots--)
        {
            Assert.Equal("Pot " + pots + " balls", Text("goalText"));
            Assert.False(Up("levelCompletePanel"));
            ShootAt(pocket);
            Run("wait 2");
        }
        Assert.Equal("Pot 0 balls", Text("goalText"));
        Assert.True(Up("levelCompletePanel"));

        // The next level (level 2) plays at once, with a goal of 10 and 15 balls.
        Run("click NextLevel", "wait 0.1");
        Assert.False(Up("pregameScreen") || Up("levelCompletePanel"));
        Assert.Equal("Pot 10 balls", Text("goalText"));
        Assert.Equal("15x", Text("ballsCounter"));

        // Level 11 enables only the first hurdle.
        Run("click OnPlay 11");
        var hurdles = UnityEngine.Object.FindObjectOfType<HurdlesParent>().hurdles;
        Assert.True(hurdles[0].activeSelf);
        // Hurdles are compared by reference, so only hurdles[0] may be active.
        Assert.False(Array.Exists(hurdles, hurdle => hurdle != hurdles[0] && hurdle.activeSelf));
    }

    [Fact]
    public void RestartPlaysTheSameLevelAtOnceAndMainMenuGoesToThePregameScreen()
    {
        // Levels 1 to 3 give 5/10, 10/15 and 15/20 goal and balls, so the goal grows by five per
        // level and the balls are the goal plus five.
        Play(3);
        // After one shot, restart must bring back the full counts, so the level starts over rather
        // than resuming.
        Run(Shot(-60), "wait 1", "click OnRestart", "wait 0.1");
        Assert.False(Up("pregameScreen"));
        Assert.True(Up("ingameScreen"));
        Assert.Equal("Pot 15 balls", Text("goalText"));
        Assert.Equal("20x", Text("ballsCounter"));

        Run("click OnMainMenu", "wait 0.1");
        Assert.True(Up("pregameScreen"));
        Assert.False(Up("ingameScreen"));
    }

    [Fact]
    public void Pause_StopsAimingAndSpawningUntilPlayFromPause()
    {
        Play(1);
        Run("click OnPause");
        Assert.True(Up("pauseScreen"));
        var cue = Cue;
        // While paused, a press shows no arrow, and a shot keeps the same cue ball with ten balls
        // left.
        Hold(true);
        Assert.False(Controller.arrow.activeSelf);
        Run("shoot 0.05");
        Assert.Same(cue, Cue);
        Assert.Equal("10x", Text("ballsCounter"));

        // After resuming and a short wait, the same shot command takes a ball.
        Run("click OnPlayFromPause", "wait 0.2");
        Assert.False(Up("pauseScreen"));
        Run("shoot 0.05");
        Assert.Equal("9x", Text("ballsCounter"));
    }

    [Fact]
    public void Mute_FlipsTheSoundSettingShownOnTheButtonsAndKeptAcrossReloads()
    {
        Begin();
        Run("click OnMute");
        Assert.True(Up("soundsOffButton") && Up("soundsOffText"));
        Assert.False(Up("soundsOnButton"));

        // The off state stays after going back to the main menu.
        Run("click OnMainMenu", "wait 0.1");
        var audio = Controller.GetComponent<AudioSource>();
        Assert.True(Up("soundsOffButton"));
        // While muted, a button click leaves the controller's AudioSource with no clip.
        Run("click OnNoAds");
        Assert.Null(audio.clip);

        // Unmuting sets the button sound, so the mute press itself sounds once sound is on.
        Run("click OnMute");
        Assert.True(Up("soundsOnButton"));
        Assert.Equal(Controller.buttonSound, audio.clip);
    }

    [Fact]
    public void Shop_OpensAndClosesAndItsMarksFollowTheStoredGems()
    {
        Begin();
        Run("click OnOpenShop");
        Assert.True(Up("shop"));
        Assert.False(Up("shopVideo") || Up("shopReward"));
        Assert.False(Up("shopAttention"));

        // Gems are written directly, and the attention marks pick up the change within 0.1 s
        // without any click.
        PlayerPrefs.SetInt("gems", 3);
        Run("wait 0.1");
        Assert.True(Up("shopAttention") && Up("shopButtonAttention"));

        Run("click OnCloseShop");
        Assert.False(Up("shop"));
    }

    [Fact]
    public void Badge_SlidesInAddingUpWhileShownAndSlidesOut()
    {
        Play(1);
        var badge = Controller.ballzBadge.transform;
        // The T key adds five balls, and within 0.3 s the badge reaches its start point.
        Run("key T", "wait 0.3");
        Assert.Equal(Controller.ballzBadgeStartPoint.position.y, badge.position.y, 2);
        Assert.Equal("balls +5", Text("ballzBadge"));

        // A second press while the badge is shown adds to the same badge, giving 10.
        Run("key T", "wait 1");
        Assert.Equal("balls +10", Text("ballzBadge"));

        // About two seconds after the first press, the badge has slid to its end point.
        Run("wait 0.8");
        Assert.Equal(Controller.ballzBadgeEndPoint.position.y, badge.position.y, 2);
    }

    [Fact]
    public void OtherButtons_DoWhatTheirCodeDoes()
    {
        Play(1);
        var audio = Controller.GetComponent<AudioSource>();
        // Rate us writes an OpenURL line to the log.
        Assert.Contains("OpenURL https://", Output(() => Run("click OnRateUs")));
        foreach (var button in new[] { "OnRestorePurchases", "OnNoAds", "OnLeaderboard" })
        {
            // The clip is cleared first, so each click must set the button sound itself.
            audio.clip = null;
            Run("click " + button);
            Assert.Equal(Controller.buttonSound, audio.clip);
        }

        // Both more-gems buttons leave both video panels hidden.
        Run("click OnMoreGems", "click OnMoreGemsShop");
        Assert.False(Up("finishScreenVideo") || Up("shopVideo"));

        // No thanks leads to the finish screen within three seconds.
        Run("click OnNoThanks", "wait 3");
        Assert.True(Up("finishScreen"));

        // The more-balls screen is shown directly so that its continue button can be tested.
        Scene0.Named["moreBallsScreen"].SetActive(true);
        Run("click OnContinuePlaying", "wait 0.2");
        Assert.False(Up("moreBallsScreen"));
    }
}

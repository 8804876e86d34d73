/*
 * Checks the rules beneath the job tests by calling controller methods directly. BallPot feeds
 * potted ball types to the level goals, and RemoveBall and FailedBall remove or gray balls near
 * the pocket. Two same-material balls are also set to meet slowly. Results are read from UI texts,
 * the ballsPotted field and the log.
 */
using UnityEngine;
using Xunit;
using static Game;

/// <summary>
/// The rules that the jobs rest on: level goals, pockets by colour, and the merge speed.
/// </summary>
public class RuleTests
{
    [Fact]
    public void LevelGoals_CompleteWhenTheBallsTheGoalTextAsksForArePotted()
    {
        // Level 7 asks for seven green pots: six leave the panel closed and the seventh completes
        // the level.
        Play(7);
        for (int i = 0; i < 6; i++)
            Controller.BallPot(ballType.Green);
        Assert.False(Up("levelCompletePanel"));
        Controller.BallPot(ballType.Green);
        Assert.Equal("Pot 0 Green balls", Text("goalText"));
        Assert.True(Up("levelCompletePanel"));

        // Level 8 asks for two purple and three others. Red, None and Yellow all count as others,
        // so the fifth call completes it.
        Play(8);
        Controller.BallPot(ballType.Purple);
        Controller.BallPot(ballType.Purple);
        Controller.BallPot(ballType.Red);
        Controller.BallPot(ballType.None);
        Assert.False(Up("levelCompletePanel"));
        Controller.BallPot(ballType.Yellow);
        Assert.Equal("Pot 0 Purple balls and 0 any other balls", Text("goalText"));
        Assert.True(Up("levelCompletePanel"));

        // Level 17 activates hurdle 6 and asks for three green, and its goal text has no word
        // "balls".
        Play(17);
        Assert.True(UnityEngine.Object.FindObjectOfType<HurdlesParent>().hurdles[6].activeSelf);
        Controller.BallPot(ballType.Green);
        Controller.BallPot(ballType.Green);
        Assert.False(Up("levelCompletePanel"));
        Controller.BallPot(ballType.Green);
        Assert.Equal("Pot 0 Green", Text("goalText"));
        Assert.True(Up("levelCompletePanel"));
    }

    [Fact]
    public void Pocket_CountsABallByItsMaterialsColour()
    {
        // Level 5 asks for five yellow pots.
        Play(5, 2);
        var pocket = new Vector3(3f, 0f, 0.25f);
        // The goal text after the pot confirms that materials[0] is the yellow material.
        var yellow = Controller.materials[0];
        Assert.True(ShootUntil(ball => ball.sharedMaterial == yellow));
        ShootAt(pocket);
        Run("wait 2");
        Assert.Equal("Pot 4 Yellow balls", Text("goalText"));

        // A potted ball of another colour still changes the balls counter but leaves the yellow
        // goal unchanged.
        Assert.True(ShootUntil(ball => ball.sharedMaterial != yellow && ball.sharedMaterial != Controller.grayMaterial));
        var counter = Text("ballsCounter");
        ShootAt(pocket);
        Run("wait 2");
        Assert.NotEqual(counter, Text("ballsCounter"));
        Assert.Equal("Pot 4 Yellow balls", Text("goalText"));

        // The debris of an explosion beside the pocket passes over it.
        var potted = Field<int>("ballsPotted");
        var gray = UnityEngine.Object.Instantiate(Controller.ball, pocket - new Vector3(1f, 0f, 0f), Quaternion.identity).GetComponent<Ball>();
        gray.sharedMaterial = Controller.grayMaterial;
        Controller.RemoveBall(gray, false);
        Run("wait 2");
        Assert.Equal(potted, Field<int>("ballsPotted"));

        // Two yellow balls that merge on their way into the pocket burst with no error.
        var still = UnityEngine.Object.Instantiate(Controller.ball, pocket - new Vector3(1f, 0f, 0f), Quaternion.identity);
        var moving = UnityEngine.Object.Instantiate(Controller.ball, pocket - new Vector3(1.6f, 0f, 0f), Quaternion.identity);
        still.GetComponentInChildren<Renderer>().sharedMaterial = yellow;
        moving.GetComponentInChildren<Renderer>().sharedMaterial = yellow;
        moving.GetComponent<Rigidbody>().velocity = new Vector3(6f, 0f, 0f);
        Assert.DoesNotContain("Exception", Output(() => Run("wait 1")));

        // A ball that a gray ball turns to stone on its way in is removed with no error.
        var stoned = UnityEngine.Object.Instantiate(Controller.ball, pocket - new Vector3(1.6f, 0f, 0f), Quaternion.identity);
        stoned.GetComponent<Ball>().sharedMaterial = yellow;
        stoned.GetComponent<Rigidbody>().velocity = new Vector3(6f, 0f, 0f);
        // FailedBall is called on a yellow ball while it is already rolling toward the pocket.
        Controller.FailedBall(stoned.GetComponent<Ball>());
        Assert.DoesNotContain("Exception", Output(() => Run("wait 1")));
    }

    [Fact]
    public void SameMaterialBalls_ThatMeetSlowerThanMinVelocityOnlyBounce()
    {
        Play(1);
        var ball = Controller.ball;
        // Both balls come from the controller's ball prefab and share its material, two units
        // apart.
        var left = UnityEngine.Object.Instantiate(ball, new Vector3(-1f, 0f, -1.5f), Quaternion.identity);
        var right = UnityEngine.Object.Instantiate(ball, new Vector3(1f, 0f, -1.5f), Quaternion.identity);
        // Each ball moves at 0.9 toward the other, so they close at 1.8.
        left.GetComponent<Rigidbody>().velocity = new Vector3(0.9f, 0f, 0f);
        right.GetComponent<Rigidbody>().velocity = new Vector3(-0.9f, 0f, 0f);
        Run("wait 2");

        Assert.True(left != null && right != null);
        // The left ball's x velocity turns negative, so it bounced back, and the zero score shows
        // there was no merge.
        Assert.True(left.GetComponent<Rigidbody>().velocity.x < 0f);
        Assert.Equal("0", Text("currentScore"));
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays scene 0 as the example does, from a fresh start with a seeded Random.
/// </summary>
static class Game
{
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;

    public static BallController Controller => BallController.Instance;
    public static GameObject Cue => Field<GameObject>("obj");
    public static List<GameObject> Balls => Field<List<GameObject>>("balls");

    public static void Begin(int seed = 1)
    {
        PlayerPrefs.DeleteAll();
        Settings.Restarting = false;
        typeof(BallController).GetField("presetIndex", Private).SetValue(null, int.MaxValue);
        UnityEngine.Random.InitState(seed);
        Player.Begin();
    }

    /// <summary>
    /// Begins and plays a level until its first cue ball is on the spot.
    /// </summary>
    public static void Play(int level, int seed = 1)
    {
        Begin(seed);
        Run("click OnPlay " + level, "wait 2");
    }

    public static T Field<T>(string name)
    {
        return (T)Player.Field(name);
    }

    public static void Run(params string[] commands)
    {
        foreach (var command in commands)
            Player.Run(command);
    }

    public static string Text(string name) => Scene0.Named[name].GetComponent<Text>().text;
    public static bool Up(string name) => Scene0.Named[name].activeSelf;
    public static float Alpha(string name) => Scene0.Named[name].GetComponent<CanvasGroup>().alpha;

    /// <summary>
    /// The screen widths to drag for a shot at the given angle (degrees, + toward +x).
    /// </summary>
    public static float Widths(double angle)
    {
        return (float)(-angle * 0.25 / 85);
    }

    public static string Shot(double angle)
    {
        return "shoot " + Widths(angle).ToString(CultureInfo.InvariantCulture);
    }

    public static double AngleTo(Vector3 target)
    {
        var from = Cue.transform.position;
        return Math.Atan2(target.x - from.x, target.z - from.z) * 180 / Math.PI;
    }

    public static void ShootAt(Vector3 target)
    {
        Run(Shot(AngleTo(target)));
    }

    /// <summary>
    /// Holds the mouse, dragged the given screen widths to the right of mid-screen, for one frame.
    /// </summary>
    public static void Hold(bool held, float widths = 0f)
    {
        Host.SetInput(held, new Vector3(Screen.width * (0.5f + widths), 960f, 0f));
        Host.Frame(Player.FrameTime);
    }

    /// <summary>
    /// Shoots away from the table's balls until the cue ball fits, at most the given number of shots.
    /// </summary>
    public static bool ShootUntil(Func<Ball, bool> fits, int shots = 12)
    {
        for (int i = 0; i < shots && !fits(Cue.GetComponent<Ball>()); i++)
            Run(Shot(-60), "wait 2");
        return fits(Cue.GetComponent<Ball>());
    }

    /// <summary>
    /// The nearest ball that fits and that the cue ball can reach with no other ball in the way.
    /// </summary>
    public static GameObject Nearest(Func<Ball, bool> which)
    {
        GameObject nearest = null;
        foreach (var ball in Balls)
        {
            if (ball != null && which(ball.GetComponent<Ball>()) && Clear(ball) && (nearest == null || Distance(ball) < Distance(nearest)))
                nearest = ball;
        }
        return nearest;
    }

    static float Distance(GameObject ball) => Vector3.Distance(ball.transform.position, Cue.transform.position);

    static bool Clear(GameObject target)
    {
        var way = (target.transform.position - Cue.transform.position).normalized;
        foreach (var ball in Balls)
        {
            var offset = ball.transform.position - Cue.transform.position;
            var along = Vector3.Dot(offset, way);
            if (ball != target && along > 0f && along < Distance(target) && (offset - way * along).magnitude < 0.6f)
                return false;
        }
        return true;
    }

    public static string Output(Action action)
    {
        var saved = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(saved);
        }
        return output.ToString();
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays scene 0 on the engine stand-in in frames of 1/60 s, taking typed commands as a player would.
/// </summary>
public static class Player
{
    public const float FrameTime = 1f / 60f;
    static readonly Vector3 middle = new Vector3(Screen.width / 2f, 960f, 0f);

    /// <summary>
    /// Registers scene 0, which loads it, and runs its first frame.
    /// </summary>
    public static void Begin()
    {
        Host.Register(Scene0.Build, Scene0.Layers);
        Host.SetInput(false, middle);
        Host.Frame(FrameTime);
    }

    /// <summary>
    /// Runs one command; false when it is quit.
    /// </summary>
    public static bool Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            return Command(words);
        }
        catch (Exception ex) when (ex is IndexOutOfRangeException || ex is FormatException || ex is OverflowException || ex is ArgumentException)
        {
            Console.WriteLine(Usage);
            return true;
        }
    }

    const string Usage = "commands: click NAME [N], shoot X, key T, wait S, quit";

    static bool Command(string[] words)
    {
        switch (words.Length == 0 ? "" : words[0])
        {
            case "":
                break;
            case "click":
                Click(words[1], words.Length > 2 ? int.Parse(words[2]) : 0);
                break;
            case "shoot":
                Shoot(float.Parse(words[1], CultureInfo.InvariantCulture));
                break;
            case "key":
                Host.SetInput(false, middle, Enum.Parse<KeyCode>(words[1]));
                Host.Frame(FrameTime);
                break;
            case "wait":
                Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine(Usage);
                break;
        }
        return true;
    }

    /// <summary>
    /// Presses the button wired to BallController's public method of that name, then runs two
    /// frames: a scene reload that the button asks for starts in the second.
    /// </summary>
    static void Click(string name, int argument)
    {
        var method = typeof(BallController).GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
        if (method == null)
        {
            Console.WriteLine("no button " + name);
            return;
        }
        try
        {
            method.Invoke(BallController.Instance, method.GetParameters().Length == 0 ? null : new object[] { argument });
        }
        catch (TargetInvocationException ex)
        {
            Console.WriteLine(ex.InnerException);
        }
        Host.Frame(FrameTime);
        Host.Frame(FrameTime);
    }

    /// <summary>
    /// Presses mid-screen, drags the given part of the screen width to the side (right for a
    /// positive one) over five frames, and releases.
    /// </summary>
    static void Shoot(float widths)
    {
        var position = middle;
        for (int i = 0; i <= 5; i++)
        {
            position.x = middle.x + widths * Screen.width * i / 5f;
            Host.SetInput(true, position);
            Host.Frame(FrameTime);
        }
        Host.SetInput(false, position);
        Host.Frame(FrameTime);
    }

    public static void Wait(float seconds)
    {
        for (int i = 0; i < Math.Round(seconds / FrameTime); i++)
            Host.Frame(FrameTime);
    }

    static string Text(string name)
    {
        return Scene0.Named[name].GetComponent<Text>().text;
    }

    static string Ball(GameObject ball)
    {
        return ball.GetComponent<Ball>().sharedMaterial?.name + " " + At(ball);
    }

    static string At(GameObject obj)
    {
        var position = obj.transform.position;
        return string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0})", position.x, position.z);
    }

    /// <summary>
    /// A private field of the running BallController, as the inspector shows it.
    /// </summary>
    public static object Field(string name)
    {
        return typeof(BallController).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(BallController.Instance);
    }

    /// <summary>
    /// The screens that are up, the counters, the goal, the sound setting, the shop marks, and the
    /// balls, the gem and the hurdle on the table as (x, z).
    /// </summary>
    public static string Status()
    {
        var screens = new List<string>();
        foreach (var name in Scene0.ScreenNames)
        {
            if (Scene0.Named[name].activeSelf && Scene0.Named[name].GetComponent<CanvasGroup>().alpha > 0f)
                screens.Add(name);
        }
        var lines = new List<string>
        {
            "screens: " + string.Join(" ", screens),
            string.Format("score {0} | {1} | balls {2} | gems {3} | goal: {4}", Text("currentScore"), Text("bestScore"), Text("ballsCounter"), Text("gemsCounter"), Text("goalText"))
        };
        if (Scene0.Named["warningImages"].GetComponent<CanvasGroup>().alpha > 0.5f)
            lines.Add("warning: " + Text("warningImages"));
        if (Vector3.Distance(Scene0.Named["ballzBadge"].transform.position, Scene0.Named["ballzBadgeStartPoint"].transform.position) < 1f)
            lines.Add("badge: " + Text("ballzBadge"));
        lines.Add("sound: " + (Scene0.Named["soundsOnButton"].activeSelf ? "on" : "off"));
        if (Scene0.Named["shopAttention"].activeSelf)
            lines.Add("shop: marks up");

        var table = new List<string>();
        foreach (var ball in (List<GameObject>)Field("balls"))
        {
            if (ball != null)
                table.Add(Ball(ball));
        }
        lines.Add("table: " + string.Join(", ", table));
        var gem = UnityEngine.Object.FindObjectOfType<Gem>();
        if (gem != null)
            lines.Add("gem: " + At(gem.gameObject));
        foreach (var hurdle in UnityEngine.Object.FindObjectOfType<HurdlesParent>().hurdles)
        {
            if (hurdle.activeSelf)
                lines.Add("hurdle: " + At(hurdle));
        }
        foreach (var name in new[] { "obj", "readyObj" })
        {
            var ball = (GameObject)Field(name);
            if (ball != null)
                lines.Add((name == "obj" ? "cue: " : "waiting: ") + Ball(ball));
        }
        return string.Join(Environment.NewLine, lines);
    }
}

// The start: does the engine's part for the game in src/ on the stand-in in stubs/. It builds the three
// scenes as the editor would have made them, runs their frames and turns typed commands into mouse and
// pointer input.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public static class Program
{
    // The parts of the loaded scene that the status line shows.
    public static GameObject Highlight;
    public static FireLevels Levels;
    public static StrokeTracker Tracker;
    public static ParticleSystem Fire;
    public static ParticleSystem Sweat;
    public static SpriteRenderer Hands;
    public static Wife Wife;
    public static SpriteRenderer Eyes;

    /// <summary>
    /// Registers the scene builders, loads the menu and runs one command for each line read from
    /// standard input; at the end of input, Quit sends OnApplicationQuit and destroys every object.
    /// </summary>
    public static void Main()
    {
        Register();
        Engine.Load("MenuScene");
        for (string line; (line = Console.ReadLine()) != null;)
        {
            Run(line);
        }

        Engine.Quit();
    }

    public static void Register()
    {
        Engine.Register("MenuScene", MenuScene);
        Engine.Register("GameScene", GameScene);
        Engine.Register("FinalScene", FinalScene);
    }

    /// <summary>
    /// Runs one command's frames, then prints the status line.
    /// </summary>
    public static void Run(string line)
    {
        // RemoveEmptyEntries lets extra spaces pass; a blank line leaves words empty, so
        // FirstOrDefault gives null, which falls to default and prints the usage line.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var mouse = Mouse.current;
        // Looked up before the switch, so outside the menu this is null and hover or leave only
        // run a frame.
        var button = Engine.Find<HoverSprite>().FirstOrDefault();
        try
        {
            switch (words.FirstOrDefault())
            {
                case "hover":
                    button?.OnPointerEnter(new PointerEventData());
                    Frames(0f, _ => { });
                    break;
                case "leave":
                    button?.OnPointerExit(new PointerEventData());
                    Frames(0f, _ => { });
                    break;
                case "click":
                    // One frame is run because a scene load asked for during a frame happens only
                    // at that frame's end in Engine.Frame.
                    Engine.Find<SceneLoader>().FirstOrDefault()?.LoadScene("GameScene");
                    Frames(0f, _ => { });
                    break;
                case "rub":
                    // The mouse x goes back and forth over length units, centred on 0; the button goes down
                    // after the first frame, so that a rub never joins the one before it.
                    float length = Number(words[1]), speed = Number(words[2]);
                    Frames(Number(words[3]), t =>
                    {
                        mouse.leftButton.isPressed = t > 0f;
                        // travel is the distance covered, folded into a back-and-forth wave; for
                        // length 1.5 and speed 2, t 0.5 gives travel 1 and x 1 - 0.75 = 0.25, and
                        // t 1 gives travel 2, folded to 3 - 2 = 1, so x is again 0.25, keeping x
                        // within -0.75 to 0.75.
                        float travel = speed * t % (2f * length);
                        mouse.position.value = new Vector2((travel < length ? travel : 2f * length - travel) - length / 2f, 0f);
                    });
                    // Releases the button so that the next command never starts with it held.
                    mouse.leftButton.isPressed = false;
                    break;
                case "wait":
                    mouse.leftButton.isPressed = false;
                    Frames(Number(words[1]), _ => { });
                    break;
                default:
                    throw new FormatException();
            }
        }
        catch (Exception e) when (e is FormatException or IndexOutOfRangeException)
        {
            Console.WriteLine($"'{line}' is not a command: hover, leave, click, rub LENGTH SPEED SECONDS, wait SECONDS");
            return;
        }

        Console.WriteLine(Status());
    }

    /// <summary>
    /// The invariant culture makes "1.5" parse the same under any locale.
    /// </summary>
    private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    /// <summary>
    /// At least one frame; input gets each frame's time since the first.
    /// </summary>
    private static void Frames(float seconds, Action<float> input)
    {
        // At 60 frames a second, wait 5 gives 300 frames, wait 0.1 gives 6, and wait 0 is raised
        // to 1.
        int count = Math.Max(1, (int)MathF.Round(seconds / Time.deltaTime));
        for (int i = 0; i < count; i++)
        {
            // input runs before the frame it belongs to, so the first call gets 0.
            input(i * Time.deltaTime);
            Engine.Frame();
        }
    }

    /// <summary>
    /// Reads the static fields set by the scene builders; any scene other than the menu and the
    /// game is shown as the final one.
    /// </summary>
    private static string Status() => Engine.Scene switch
    {
        "MenuScene" => $"MenuScene: highlight {(Highlight.activeSelf ? "shown" : "hidden")}",
        "GameScene" => FormattableString.Invariant(
            $"GameScene: level {Levels.CurrentLevel} progress {Levels.LevelProgress:0.00} won {Levels.HasWon} fires lit {Levels.fires.Count(f => f.activeSelf)} stroke {Tracker.AverageStrokeLength:0.00} speed {Tracker.AverageSpeed:0.00} particles {Fire.emitted} start speed {Fire.main.startSpeed.constant} sweat {Sweat.emission.rateOverTime.constant:0.00} hands {Hands.sprite?.name} wife x {Wife.transform.position.x:0.00}"),
        _ => $"FinalScene: eyes {(Eyes.enabled ? "shown" : "hidden")}",
    };

    /// <summary>
    /// A length of 1.5 keeps an AudioSource's isPlaying true for 1.5 seconds of game time after
    /// Play.
    /// </summary>
    private static AudioClip Clip(string name) => new() { name = name, length = 1.5f };

    /// <summary>
    /// Numbered from 1, so Clips("rub", 3) gives rub1, rub2 and rub3.
    /// </summary>
    private static AudioClip[] Clips(string name, int count) =>
        Enumerable.Range(1, count).Select(i => Clip(name + i)).ToArray();

    /// <summary>
    /// A new object holding T, inactive while its fields are set.
    /// </summary>
    private static T Add<T>(string name) where T : Component, new()
    {
        var gameObject = new GameObject { name = name };
        gameObject.SetActive(false);
        return gameObject.AddComponent<T>();
    }

    public static void MenuScene()
    {
        var audio = Add<AudioController>("AudioController");
        // The tests expect this many AudioSources after the menu loads.
        audio.MAXNUMBEROFSOUNDS = 8;
        Highlight = new GameObject { name = "Highlight" };
        // Hidden until a hover turns it on.
        Highlight.SetActive(false);
        var button = Add<HoverSprite>("PlayButton");
        button.gameObject.AddComponent<SceneLoader>();
        // Engine.Set goes by reflection, so it reaches private serialized fields as well as public
        // ones.
        Engine.Set(button, "target", Highlight);
        audio.gameObject.SetActive(true);
        button.gameObject.SetActive(true);
    }

    public static void GameScene()
    {
        // Added to an active object and found by Camera.main through Engine.Find.
        new GameObject { name = "Main Camera" }.AddComponent<Camera>();
        var hands = Add<SimpleAnimator>("Hands");
        Hands = hands.spriteRenderer = hands.gameObject.AddComponent<SpriteRenderer>();
        // The frames sit at y -2.9, -2.8 and -2.7, so the shown frame can be told apart by
        // position as well as by sprite.
        hands.frames = Enumerable.Range(1, 3).Select(i => new SimpleAnimationFrame
        {
            name = "frame" + i, sprite = new Sprite { name = "hands" + i }, position = new Vector3(0f, -3f + 0.1f * i)
        }).ToArray();
        Sweat = new GameObject { name = "Sweat" }.AddComponent<ParticleSystem>();
        Fire = new GameObject { name = "FireParticles" }.AddComponent<ParticleSystem>();
        Tracker = Add<StrokeTracker>("StrokeTracker");
        Levels = Add<FireLevels>("FireLevels");
        // The tracker and the levels refer to each other, so both are made before either is wired.
        Engine.Set(Tracker, "handsAnimator", hands);
        Engine.Set(Tracker, "sweat", Sweat);
        Engine.Set(Tracker, "fire", Fire);
        Engine.Set(Tracker, "fireLevels", Levels);
        Engine.Set(Tracker, "rubSfxs", Clips("rub", 3));
        Engine.Set(Levels, "tracker", Tracker);
        Engine.Set(Levels, "tooSlowClip", Clip("tooSlow"));
        Engine.Set(Levels, "tooFastClip", Clip("tooFast"));
        Engine.Set(Levels, "tooNarrowClip", Clip("tooNarrow"));
        Engine.Set(Levels, "tooWideClip", Clip("tooWide"));
        Levels.fires = Enumerable.Range(1, 3).Select(i => new GameObject { name = "Fire" + i }).ToArray();
        // No fire is lit when the game begins.
        Array.ForEach(Levels.fires, f => f.SetActive(false));
        var line = new GameObject { name = "Trail" }.AddComponent<LineRenderer>();
        line.positionCount = 8;
        Engine.Set(Levels, "line", line);
        Wife = Add<Wife>("Wife");
        Wife.transform.position = new Vector3(12f, 1f);
        // Linear and clamped: aimCurveIn gives 12 at 0, 9 at 0.5 and 6 at 1 or later; aimCurveOut
        // runs the other way.
        Wife.aimCurveIn = AnimationCurve.Linear(0f, 12f, 1f, 6f);
        Wife.aimCurveOut = AnimationCurve.Linear(0f, 6f, 1f, 12f);
        Wife.SFXSNags = Clips("nag", 3);
        Wife.minTimeBetweenNags = 5f;
        Wife.maxTimeBetweenNags = 10f;
        // Activated only after all wiring, in this order, so each Awake sees every field and the
        // scripts wake in this order.
        foreach (var script in new Component[] { hands, Tracker, Levels, Wife })
        {
            script.gameObject.SetActive(true);
        }
    }

    public static void FinalScene()
    {
        var final = Add<Final>("Final");
        final.finalSpeaks = Clips("speech", 3);
        // The renderer starts enabled, so the status shows the eyes until a script hides them.
        Eyes = final.eyes = new GameObject { name = "Eyes" }.AddComponent<SpriteRenderer>();
        final.eyeSfx = Clip("eye");
        final.gameObject.SetActive(true);
    }
}

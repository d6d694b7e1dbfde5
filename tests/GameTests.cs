/*
 * The tests drive the game through Program.Run commands and single frames from Move, then check
 * the scene through Program's static fields, Engine.Find and the printed lines in Engine.Log.
 * Because Engine, Time, Mouse and Program keep static state, each test begins with Engine.Quit,
 * which destroys every object and clears the log, the coroutines and the time, and then loads the
 * menu itself. Sound checks go through Played, which picks clip names out of the "play" lines.
 * PlayerPrefs lives in a file in the working folder, so it outlasts Quit and carries from one test
 * to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

// The stand-in keeps one world: the tests of this one class run one at a time, each from a fresh start.
public class GameTests
{
    /// <summary>
    /// Quit leaves the builder table as it is, so registering again only overwrites the same three
    /// entries.
    /// </summary>
    public GameTests()
    {
        Engine.Quit();
        Program.Register();
    }

    /// <summary>
    /// Load builds the menu at once without running a frame; the commands run the frames.
    /// </summary>
    private static void Start(params string[] commands)
    {
        Engine.Load("MenuScene");
        Run(commands);
    }

    private static void Run(params string[] commands) => Array.ForEach(commands, Program.Run);

    // The second word of each line that the stand-in printed: a clip's name or a scene's.
    private static string[] Names(IEnumerable<string> lines) => lines.Select(l => l.Split(' ')[1]).ToArray();

    /// <summary>
    /// A prefix match: "too" catches tooSlow, tooFast, tooNarrow and tooWide, and "rub" catches
    /// rub1 to rub3.
    /// </summary>
    private static string[] Played(string prefix) => Names(Engine.Log.Where(l => l.StartsWith("play " + prefix)));

    private static int FiresLit() => Program.Levels.fires.Count(f => f.activeSelf);

    /// <summary>
    /// frameDelay is private, so it is read by reflection.
    /// </summary>
    private static float FrameDelay(SimpleAnimator animator) =>
        (float)typeof(SimpleAnimator).GetField("frameDelay", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(animator);

    // Frames with the button held (or not) and the mouse at each x in turn.
    private static void Move(bool pressed, params float[] xs)
    {
        // One frame per x, with the button set anew before each.
        foreach (float x in xs)
        {
            Mouse.current.leftButton.isPressed = pressed;
            Mouse.current.position.value = new Vector2(x, 0f);
            Engine.Frame();
        }
    }

    [Fact]
    public void Menu_HoverShowsTheHighlight_LeaveHidesIt_ClickLoadsTheGame()
    {
        Start("hover");
        Assert.True(Program.Highlight.activeSelf);
        Run("leave");
        Assert.False(Program.Highlight.activeSelf);
        Run("click");
        Assert.Equal("GameScene", Engine.Scene);
    }

    [Fact]
    public void AudioController_IsKeptAcrossLoads_StopsAll_AndReadsAndSavesTheVolume()
    {
        // Saved before Start so the AudioController reads 0.5 when the menu loads.
        PlayerPrefs.SetFloat("sfxVolume", 0.5f);
        Start("click", "wait 6");
        var audio = AudioController.Instance;
        Assert.Single(Played("tooSlow"));
        Assert.Contains(Engine.Find<AudioSource>(), s => s.isPlaying);
        audio.StopSfxAll();
        Assert.DoesNotContain(Engine.Find<AudioSource>(), s => s.isPlaying);

        // The load happens at the end of the first frame of wait 1.
        SceneManager.LoadScene("MenuScene");
        Run("wait 1");
        Assert.Same(audio, AudioController.Instance);
        Assert.Same(audio, Engine.Find<AudioController>().Single());
        // Eight sources survive the reload with the controller, matching MAXNUMBEROFSOUNDS in the
        // menu builder.
        Assert.Equal(8, Engine.Find<AudioSource>().Count());
        Assert.All(Engine.Find<AudioSource>(), s => Assert.Equal(0.5f, s.volume));

        // After Quit sends OnApplicationQuit, the file is expected to hold 0.5 again in place of
        // the 0.9 written here.
        PlayerPrefs.SetFloat("sfxVolume", 0.9f);
        Engine.Quit();
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("sfxVolume", 1f));
    }

    [Fact]
    public void AudioController_HandsOutSourcesRoundRobin_AndStopSfxIgnoresIndicesOutOfRange()
    {
        Start();
        var clip = new AudioClip { name = "test", length = 1f };
        // No frame runs, so no clip ends: nine plays over eight sources go 1 to 7, wrap to 0, then
        // 1.
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 0, 1 }, Enumerable.Range(0, 9).Select(_ => AudioController.Instance.Play(clip)));
        AudioController.Instance.StopSfx(-1);
        AudioController.Instance.StopSfx(8);
        AudioController.Instance.StopSfx(0);
        // -1 and 8 lie outside the eight sources; stopping 0 leaves 7 of 8 playing.
        Assert.Equal(7, Engine.Find<AudioSource>().Count(s => s.isPlaying));
    }

    [Fact]
    public void Rubbing_BecomesStrokes_ThatDriveFireSweatAndSounds()
    {
        Start("click", "rub 1.5 2 5");
        var tracker = Program.Tracker;
        Assert.InRange(tracker.AverageStrokeLength, 1.4f, 1.5f);
        Assert.InRange(tracker.AverageSpeed, 1.8f, 2.2f);
        Assert.Equal(0.135f * tracker.AverageSpeed * tracker.AverageSpeed, Program.Sweat.emission.rateOverTime.constant, 4);
        Assert.Equal(7f, Program.Fire.main.startSpeed.constant);
        Assert.Empty(Played("rub"));

        // Four units at eight units a second is enough to emit fire particles and rub sounds.
        Run("rub 4 8 3");
        Assert.True(Program.Fire.emitted > 0);
        Assert.NotEmpty(Played("rub"));
        // Two idle seconds bring the averages and the sweat rate back to 0.
        Run("wait 2");
        Assert.Equal(0f, Program.Sweat.emission.rateOverTime.constant);
        Assert.Equal(0f, tracker.AverageSpeed);
        Assert.Equal(0f, tracker.AverageStrokeLength);
    }

    [Fact]
    public void Strokes_EndOnlyAtAReversal_AreDroppedWhenShort_AndNeedTheButton()
    {
        Start("click");
        var tracker = Program.Tracker;
        // A backward wobble of 0.05 does not end the stroke; the reversal at 2 does.
        Move(true, 0f, 0.5f, 1f, 0.95f, 1.5f, 2f, 1.8f);
        // The stroke from 0 to 2 counts as one of 2 units.
        Assert.Equal(2f, Assert.Single(tracker.Strokes).distance, 4);

        Engine.Set(tracker, "minStrokeDistance", 0.5f);
        // From 2 back to 1.6 is 0.4, below the new 0.5 minimum, so no second stroke is kept.
        Move(true, 1.6f, 1.8f);
        Assert.Single(tracker.Strokes);

        // Swings of 2 units with the button up make no stroke.
        Move(false, 0f, 2f, 0f, 2f);
        Assert.Single(tracker.Strokes);
    }

    [Fact]
    public void RubSounds_PlayAtMostFourInARollingSecond()
    {
        // Strokes of 0.5 at 6 units a second come about 12 a second, so a limit of four a rolling
        // second allows 4 to 8 sounds in 2 seconds.
        Start("click", "rub 0.5 6 2");
        Assert.InRange(Played("rub").Length, 4, 8);
    }

    [Fact]
    public void Stages_EachPassedWindowLightsAFire_AndTheFourthLoadsTheFinalScene()
    {
        // Each window is judged on the first frame after it, so a stage shows passed one command later.
        Start("click", "wait 5", "rub 1.5 2 5", "rub 2 3 5");
        // The only hint is the tooSlow from the idle five seconds.
        Assert.Single(Played("tooSlow"));
        Assert.Equal(1, FiresLit());
        Run("rub 2.5 4 7");
        Assert.Equal(2, FiresLit());
        Run("rub 3 5 10");
        Assert.Equal(3, FiresLit());
        Run("wait 1");
        Assert.Equal("FinalScene", Engine.Scene);
        // Reaching the final scene adds no further hint.
        Assert.Single(Played("too"));
    }

    [Fact]
    public void Hints_JudgeSpeedBeforeLength()
    {
        // Speed 5 with length 0.5 gives tooFast, speed 2 with length 0.5 gives tooNarrow, and
        // length 3 gives tooWide.
        Start("click", "rub 0.5 5 5", "rub 0.5 2 5", "rub 3 2 5", "wait 1");
        Assert.Equal(new[] { "tooFast", "tooNarrow", "tooWide" }, Played("too"));
    }

    [Fact]
    public void Trail_FirstPointSitsOnTheCursor_TheRestFollowIt()
    {
        Start("click", "rub 2 3 1");
        var line = Engine.Find<LineRenderer>().Single();
        var before = Enumerable.Range(0, line.positionCount).Select(line.GetPosition).ToArray();
        // One frame with the button released.
        Run("wait 0");
        Vector3 cursor = Mouse.current.position.ReadValue();
        Assert.Equal(cursor.x, line.GetPosition(0).x);
        for (int i = 1; i < line.positionCount; i++)
        {
            // Point i takes the old position of point i - 1, moved 1% toward the cursor.
            Assert.Equal(Vector3.Lerp(before[i - 1], cursor, 0.01f).x, line.GetPosition(i).x, 5);
        }
    }

    [Fact]
    public void Hands_LoopTheirFrames_WithAShorterDelayWhenRubbedFaster()
    {
        Start("click");
        var animator = Engine.Find<SimpleAnimator>().Single();
        var shown = new List<string>();
        // x steps 0.1 a frame: 0 at i 0, 1.5 at i 15 and back to 0.1 at i 29, so 360 frames give
        // 12 sweeps.
        for (int i = 0; i < 360; i++)
        {
            // Held, back and forth over 1.5 units at 3 units a second.
            Move(true, 1.5f - Math.Abs(i % 30 / 10f - 1.5f));
            // Checks once every 15 frames, when i % 15 is 14.
            if (i % 15 < 14)
            {
                continue;
            }

            var frame = animator.frames.Single(f => f.sprite == Program.Hands.sprite);
            Assert.Equal(frame.position.y, Program.Hands.transform.position.y);
            shown.Add(frame.name);
        }

        // The loop wraps from the last frame back to the first.
        Assert.Contains(("frame3", "frame1"), shown.Zip(shown.Skip(1)));
        float slow = FrameDelay(animator);
        Run("rub 3 5 5");
        Assert.True(FrameDelay(animator) < slow);

        // Letting go stops them.
        Run("wait 0");
        var held = Program.Hands.sprite;
        Run("wait 5");
        Assert.Same(held, Program.Hands.sprite);
    }

    [Fact]
    public void Hands_HoldTheirFrame_WhileRubbingMakesNoStrokes()
    {
        // Ten units at one unit a second never turn in 3 seconds, so no stroke forms.
        Start("click", "rub 10 1 3");
        var sprite = Program.Hands.sprite;
        Run("rub 10 1 3");
        Assert.Same(sprite, Program.Hands.sprite);
    }

    [Fact]
    public void Hover_WithoutATarget_DoesNothing()
    {
        Start();
        Engine.Set(Engine.Find<HoverSprite>().Single(), "target", null);
        Run("hover");
        Assert.False(Program.Highlight.activeSelf);
    }

    [Fact]
    public void Wife_WaitsSlidesInNagsSlidesOut_AndComesAgain()
    {
        Start("click");
        // Records 'o' above x 11.5 and 'i' below 6.5, only when the side changes, over 30 seconds
        // at 0.5 a step; the wife starts at 12, so the first mark is 'o'.
        var seen = "";
        for (int i = 0; i < 60; i++)
        {
            Run("wait 0.5");
            float x = Program.Wife.transform.position.x;
            char where = x < 6.5f ? 'i' : x > 11.5f ? 'o' : '-';
            if (where != '-' && !seen.EndsWith(where))
            {
                seen += where;
            }
        }

        Assert.StartsWith("oioi", seen);
        Assert.True(Played("nag").Length >= 2);
    }

    [Fact]
    public void Final_PlaysTheSpeechesInOrder_BlinksThrice_ThenLoadsTheMenu()
    {
        // The same route as the stages test, ending in the final scene.
        Start("click", "wait 5", "rub 1.5 2 5", "rub 2 3 5", "rub 2.5 4 7", "rub 3 5 10", "wait 1");
        int loaded = Engine.Log.IndexOf("scene FinalScene");
        var eyes = new List<bool>();
        // Samples the eyes every 0.1 seconds for at most 30 seconds, stopping once the scene
        // changes.
        for (int i = 0; i < 300 && Engine.Scene == "FinalScene"; i++)
        {
            eyes.Add(Program.Eyes.enabled);
            Run("wait 0.1");
        }

        // Counts changes from shown to hidden.
        Assert.Equal(3, eyes.Zip(eyes.Skip(1)).Count(p => p.First && !p.Second));
        // Every printed line after the final scene's load line, down to the menu load.
        Assert.Equal(new[] { "speech1", "speech2", "speech3", "eye", "eye", "eye", "MenuScene" }, Names(Engine.Log.Skip(loaded + 1)));
    }
}

/*
 * Grades the player's rubbing in timed windows. StrokeTracker reports each finished stroke through
 * OnStroke, and the handler adds it to running totals of distance, time and count. Update fills a
 * window as long as the current level's requiredTime, then Evaluate compares the average speed and
 * stroke length with that level's ranges and clears the totals. Passing advances the level and
 * turns on a fire object, and passing the last level loads FinalScene. Failing plays a clip that
 * names the bound that was missed. Each frame a LineRenderer trail is also pulled toward the
 * mouse.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

[Serializable]
public struct FireLevel
{
    /// <summary>
    /// The bounds are inclusive. Lengths are world-space x distances per stroke and speeds are
    /// world units per second, as StrokeTracker measures them.
    /// </summary>
    public float minStrokeLength;
    public float maxStrokeLength;
    public float minSpeed;
    public float maxSpeed;
    public float requiredTime;
}

public class FireLevels : MonoBehaviour
{
    [SerializeField] private FireLevel[] levels = new FireLevel[4];
    [SerializeField] private StrokeTracker tracker;

    [SerializeField] private AudioClip tooSlowClip;
    [SerializeField] private AudioClip tooFastClip;
    [SerializeField] private AudioClip tooNarrowClip;
    [SerializeField] private AudioClip tooWideClip;

    public GameObject[] fires;

    [SerializeField] private LineRenderer line;

    private const float FOLLOW_FACTOR = 0.01f;

    private float windowTimer;
    private float totalDistance;
    private float totalTime;
    private int strokeCount;

    private int currentLevel;
  
    public int CurrentLevel => currentLevel;
    /// <summary>
    /// This is the fraction of the current window that has elapsed, not of the rubbing that passed;
    /// 2.5 seconds into a 5-second window gives 0.5.
    /// </summary>
    public float LevelProgress => won ? 1f : windowTimer / levels[currentLevel].requiredTime;
    public bool HasWon => won;

    private bool won;

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor. It fills in four
    /// default levels, each asking for longer and faster strokes than the one before.
    /// </summary>
    private void Reset()
    {
        levels = new FireLevel[]
        {
            new()
            {
                minStrokeLength = 1f,
                maxStrokeLength = 2f,
                minSpeed = 1f,
                maxSpeed = 3f,
                requiredTime = 5f
            },
            new()
            {
                minStrokeLength = 1.5f,
                maxStrokeLength = 2.5f,
                minSpeed = 2f,
                maxSpeed = 4f,
                requiredTime = 5f
            },
            new()
            {
                minStrokeLength = 2f,
                maxStrokeLength = 3f,
                minSpeed = 3f,
                maxSpeed = 5f,
                requiredTime = 7f
            },
            new()
            {
                minStrokeLength = 2.5f,
                maxStrokeLength = 4f,
                minSpeed = 4f,
                maxSpeed = 6f,
                requiredTime = 10f
            },
        };
    }

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable means strokes are only counted while the
        // component is enabled.
        tracker.OnStroke += HandleStroke;
    }

    private void OnDisable()
    {
        tracker.OnStroke -= HandleStroke;
    }

    private void HandleStroke(StrokeSample sample)
    {
        if (won)
        {
            return;
        }

        totalDistance += sample.distance;
        totalTime += sample.duration;
        strokeCount++;
    }

    private void Update()
    {
        UpdateLine();

        if (won)
        {
            return;
        }

        // The window runs on game time whether or not strokes arrive, so a window with no rubbing
        // is still graded, and it fails.
        windowTimer += Time.deltaTime;

        if (windowTimer < levels[currentLevel].requiredTime)
        {
            return;
        }

        windowTimer = 0f;
        Evaluate();
    }

    private void UpdateLine()
    {
        Vector3 targetPos = Camera.main.ScreenToWorldPoint(Mouse.current.position.ReadValue());
        targetPos.z = 0;

        // Walking from the tail toward the head reads each predecessor before it moves this frame.
        // Point i becomes point i-1's old position nudged 1% toward the cursor, so the trail lags
        // and bunches behind the head.
        for (int i = line.positionCount - 1; i > 0; i--)
        {
            Vector3 temp = line.GetPosition(i - 1);
            temp.z = 0;

            line.SetPosition(i, Vector3.Lerp(temp, targetPos, FOLLOW_FACTOR));
        }

        line.SetPosition(0, targetPos);
    }

    private void Evaluate()
    {
        var current = levels[currentLevel];

        // Speed is total distance over total time, not a mean of per-stroke speeds. Strokes of 2
        // units in 0.5 s and 2 units in 1 s give 4/1.5 ≈ 2.67 speed and 2 average length. With no
        // strokes both values are 0.
        float avgSpeed = totalTime > 0f ? totalDistance / totalTime : 0f;
        float avgStroke = strokeCount > 0 ? totalDistance / strokeCount : 0f;

        // The totals are cleared before grading, so every window is judged only on its own
        // strokes.
        totalDistance = 0f;
        totalTime = 0f;
        strokeCount = 0;

        bool speedOk = avgSpeed >= current.minSpeed && avgSpeed <= current.maxSpeed;
        bool strokeOk = avgStroke >= current.minStrokeLength && avgStroke <= current.maxStrokeLength;

        if (speedOk && strokeOk)
        {
            currentLevel++;
            if (currentLevel >= levels.Length)
            {
                won = true;
                SceneManager.LoadScene("FinalScene");
            }
            else
            {
                Debug.Log($"level {currentLevel} passed, moving to level {currentLevel + 1}");
                // After passing level 0 the first fire is shown, so fires needs an entry for each
                // level but the last.
                fires[currentLevel - 1].SetActive(true);
            }

            return;
        }

        if (AudioController.Instance == null)
        {
            return;
        }

        // Speed is checked first, so when both checks fail only the speed clip plays.
        if (!speedOk)
        {
            AudioController.Instance.Play(avgSpeed < current.minSpeed ? tooSlowClip : tooFastClip);
        }
        else
        {
            AudioController.Instance.Play(avgStroke < current.minStrokeLength ? tooNarrowClip : tooWideClip);
        }
    }

}

/*
 * Turns horizontal mouse movement into back-and-forth strokes while the left button is held. Each
 * frame it reads the cursor's world x. Once the cursor moves engageDistance from a start point, a
 * direction is set and the farthest point reached that way is tracked. When the cursor comes back
 * by reversalThreshold, the span from the start to that extreme becomes a StrokeSample. The sample
 * is queued, raised through OnStroke, and its extreme becomes the next start. The recent samples
 * feed averages that drive the rubbing sounds, fire particles, hand animation speed and sweat
 * emission.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

[Serializable] 
public struct StrokeSample
{
    public float distance;
    public float duration;
    public float speed;
    public float time;
}

public class StrokeTracker : MonoBehaviour
{
    [SerializeField] private float engageDistance = 0.05f;
    [SerializeField] private float reversalThreshold = 0.1f;
    [SerializeField] private float minStrokeDistance = 0.05f;
    [SerializeField] private float sampleLifetime = 1f;
    [SerializeField] private int maxSamples = 20;
    [SerializeField] private bool onlyWhilePressed = true;
    [SerializeField] private SimpleAnimator handsAnimator;
    [SerializeField] private ParticleSystem sweat;
    [SerializeField] private ParticleSystem fire;
    [SerializeField] private FireLevels fireLevels;

    [SerializeField] private AudioClip[] rubSfxs;
    
    /// <summary>
    /// Samples leave the queue once they are older than sampleLifetime, or once more than
    /// maxSamples are held.
    /// </summary>
    private readonly Queue<StrokeSample> strokes = new();
    /// <summary>
    /// Holds the times of rub sounds played in the last second, which limits them to four per
    /// second.
    /// </summary>
    private readonly Queue<float> sfxPlayTimes = new();

    private ParticleSystem.MainModule fireMain;
    private ParticleSystem.EmissionModule sweatEmission;

    private float lastX;
    private float segStartX;
    private float extremeX;
    private float segStartTime;
    private float extremeTime;
    private float opposeTravel;
    private int direction;
    private bool tracking;

    public event Action<StrokeSample> OnStroke;

    public StrokeSample LastStroke { get; private set; }
    public IReadOnlyCollection<StrokeSample> Strokes => strokes;
    public float CurrentX => lastX;
    public float SegmentStartX => segStartX;
    public bool HasActiveSegment => tracking && direction != 0;
    public float LastActivityTime { get; private set; }
    public float InstantSpeed { get; private set; }

    /// <summary>
    /// This is the mean of the per-stroke speeds, which differs from the distance-over-time average
    /// that FireLevels uses.
    /// </summary>
    public float AverageSpeed
    {
        get
        {
            if (strokes.Count == 0)
            {
                return 0f;
            }

            float total = 0f;
            foreach (var s in strokes)
            {
                total += s.speed;
            }

            return total / strokes.Count;
        }
    }

    public float AverageStrokeLength
    {
        get
        {
            if (strokes.Count == 0)
            {
                return 0f;
            }

            float total = 0f;
            foreach (var s in strokes)
            {
                total += s.distance;
            }

            return total / strokes.Count;
        }
    }

    private void Start()
    {
        fireMain = fire.main;
        sweatEmission = sweat.emission;
    }

    private void Update()
    {
        // Samples are enqueued with the current time, so the oldest is always at the front and
        // pruning can stop at the first sample that is still fresh.
        while (strokes.Count > 0 && Time.time - strokes.Peek().time > sampleLifetime)
        {
            strokes.Dequeue();
        }

        // Releasing the button clears the segment, so the next press starts a new anchor. An
        // infinite delay freezes the hand animation.
        if (onlyWhilePressed && !Mouse.current.leftButton.isPressed)
        {
            tracking = false;
            direction = 0;
            InstantSpeed = 0f;
            sweatEmission.rateOverTime = 0f;
            handsAnimator.SetDelay(float.PositiveInfinity);
            return;
        }

        float x = Camera.main.ScreenToWorldPoint(Mouse.current.position.ReadValue()).x;

        // The first frame of a press only sets the anchor, because there is no earlier position to
        // measure movement from.
        if (!tracking)
        {
            tracking = true;
            lastX = x;
            segStartX = x;
            extremeX = x;
            segStartTime = Time.time;
            extremeTime = Time.time;
            opposeTravel = 0f;
            direction = 0;
            return;
        }

        float dx = x - lastX;
        lastX = x;

        float frameSpeed = Time.deltaTime > 0f ? Mathf.Abs(dx) / Time.deltaTime : 0f;
        // The speed is eased toward the frame speed at a rate of about 10 per second. At 30 fps
        // the step is 1 - e^-0.33 ≈ 0.28 of the gap.
        InstantSpeed = Mathf.Lerp(InstantSpeed, frameSpeed, 1f - Mathf.Exp(-10f * Time.deltaTime));

        if (frameSpeed > 0f)
        {
            LastActivityTime = Time.time;
        }

        if (direction == 0)
        {
            float engaged = x - segStartX;
            if (Mathf.Abs(engaged) >= engageDistance)
            {
                direction = engaged > 0f ? 1 : -1;
                extremeX = x;
                extremeTime = Time.time;
            }

            // Until a direction is set, this return also skips the fire, hand animation and sweat
            // updates below.
            return;
        }

        // Movement in the current direction pushes the extreme out and resets the backward travel,
        // so small jitters cannot add up into a reversal.
        if (dx * direction > 0f)
        {
            extremeX = x;
            extremeTime = Time.time;
            opposeTravel = 0f;
        }
        else if (dx != 0f)
        {
            opposeTravel += Mathf.Abs(dx);

            // For example, starting at 0, reaching 1.2 and coming back to 1.05 adds 0.15 of
            // backward travel, which gives a stroke of length 1.2.
            if (opposeTravel >= reversalThreshold)
            {
                float dist = Mathf.Abs(extremeX - segStartX);

                if (dist >= minStrokeDistance)
                {
                    // The floor on duration keeps the division finite when the extreme was reached
                    // in the same instant the segment began.
                    float dur = Mathf.Max(extremeTime - segStartTime, 0.001f);
                    var sample = new StrokeSample
                    {
                        distance = dist,
                        duration = dur,
                        speed = dist / dur,
                        time = Time.time
                    };

                    strokes.Enqueue(sample);
                    while (strokes.Count > maxSamples)
                    {
                        strokes.Dequeue();
                    }

                    LastStroke = sample;
                    OnStroke?.Invoke(sample);
                }

                // The next stroke is measured from the old extreme, so consecutive strokes share
                // an end point. The extreme restarts at the current position.
                segStartX = extremeX;
                segStartTime = extremeTime;
                direction = -direction;

                // Rub sounds play only on reversals, and only while the average stroke speed is
                // above 3.
                if (AverageSpeed > 3 && rubSfxs != null && rubSfxs.Length > 0 && AudioController.Instance != null)
                {
                    while (sfxPlayTimes.Count > 0 && Time.time - sfxPlayTimes.Peek() > 1f)
                    {
                        sfxPlayTimes.Dequeue();
                    }

                    if (sfxPlayTimes.Count < 4)
                    {
                        sfxPlayTimes.Enqueue(Time.time);
                        AudioController.Instance.Play(rubSfxs[UnityEngine.Random.Range(0, rubSfxs.Length)]);
                    }
                }

                opposeTravel = 0f;
                extremeX = x;
                extremeTime = Time.time;
            }
        }

        // Every tenth frame: with an average speed of 20 and an average length of 2, speed is 2.2,
        // so 2 fire particles are emitted and the frame delay is 1/4.4 ≈ 0.23 s. With no samples,
        // speed is 0 and 1/0 gives infinity, which freezes the hands.
        if (Time.frameCount % 10 == 0)
        {
            var speed = (AverageSpeed / 10) + (AverageStrokeLength / 10);
            fire.Emit((int)speed);
            // Particle start speed rises with the fire level, from 7 at level 0 to 13 at level 3.
            fireMain.startSpeed = 5 + 2 * (fireLevels.CurrentLevel + 1);
            handsAnimator.SetDelay(1 / (speed * 2));
        }

        // Sweat grows with the square of the average speed: 10 gives 13.5 per second, and the 100
        // cap is reached near a speed of 27.
        sweatEmission.rateOverTime = MathF.Min(AverageSpeed * AverageSpeed * 0.135f, 100f);
    }

}

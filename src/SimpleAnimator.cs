using UnityEngine;

/// <summary>
/// Loops through frames on a timer, moving the renderer to each frame's position.
/// </summary>
public class SimpleAnimator : MonoBehaviour
{
    private float frameDelay = 0.15f;
    public SimpleAnimationFrame[] frames;
    public SpriteRenderer spriteRenderer;
    private int currentFrame;
    private float lastFrame;
    

    private void Update()
    {
        // Only one frame advances per Update, so delays shorter than a frame cap at the frame
        // rate.
        if(Time.time<=lastFrame+frameDelay)
            return;
        
        lastFrame=Time.time;
        currentFrame++;

        if(currentFrame>=frames.Length)
            currentFrame=0;
            
        spriteRenderer.sprite=frames[currentFrame].sprite;
        spriteRenderer.transform.position=frames[currentFrame].position;
    }

    /// <summary>
    /// Set each 10 frames by StrokeTracker while the button is held, and to infinity (stopped)
    /// when it is let go; faster rubbing gives a shorter delay.
    /// </summary>
    public void SetDelay(float delay)
    {
        this.frameDelay = delay;
    }
}

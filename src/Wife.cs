/*
 * Makes a character slide in, play a random nag clip, slide out and pause before doing it again.
 * Update starts the playIt coroutine when the playing flag is clear and the nag time has passed.
 * The coroutine moves the character along the in curve for one second, plays the clip and waits
 * for its length, moves along the out curve for one second, waits a random pause, then clears the
 * flag.
 */
using System.Collections;
using UnityEngine;

public class Wife : MonoBehaviour
{
    public AnimationCurve aimCurveIn;
    public AnimationCurve aimCurveOut;
    public AudioClip[] SFXSNags;
    public float minTimeBetweenNags;
    public float maxTimeBetweenNags;
    private float nextNagTime;
    private bool playing;
    private Vector2 startPos;



    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        startPos = transform.position;

        // The first nag comes after the minimum plus a random gap; with 5 and 10 that is 10 to 15
        // seconds.
        nextNagTime = minTimeBetweenNags + Random.Range(minTimeBetweenNags, maxTimeBetweenNags);
    }

    // Update is called once per frame
    void Update()
    {
        if (playing == false && Time.time > nextNagTime)
        {
            playing = true;
            StartCoroutine(playIt());
        }

    }

    private IEnumerator playIt()
    {

        float t = 0;
        // Each curve is sampled over one second of t and its value is used as an absolute x. The
        // starting y is kept, and z becomes 0.
        while (t < 1)
        {
            float xComing = aimCurveIn.Evaluate(t);

            transform.position = new Vector3(xComing, startPos.y);
            yield return null;
            t += Time.deltaTime;
        }

        var clip = SFXSNags[Random.Range(0, SFXSNags.Length)];

        AudioController.Instance.Play(clip);

        yield return new WaitForSeconds(clip.length);

        t = 0;
        while (t < 1)
        {
            float xGoing = aimCurveOut.Evaluate(t);

            transform.position = new Vector3(xGoing, startPos.y);
            yield return null;
            t += Time.deltaTime;
        }

        yield return new WaitForSeconds(Random.Range(minTimeBetweenNags,maxTimeBetweenNags));

        playing = false;
        // Setting the next time to now makes the pause waited inside the coroutine the only gap,
        // so Update starts the next nag on the following frame.
        nextNagTime = Time.time;
    }


}

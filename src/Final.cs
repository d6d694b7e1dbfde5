/*
 * Plays the ending sequence from a coroutine started at Start. It silences every pooled sound,
 * plays each speech clip back to back, then blinks the eyes sprite three times with a sound, and
 * finally returns to MenuScene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Final : MonoBehaviour
{
    public AudioClip[] finalSpeaks;
    public SpriteRenderer eyes;
    public AudioClip eyeSfx;

    void Start()
    {
        StartCoroutine(PlayOutTheScene());
    }

    private IEnumerator PlayOutTheScene()
    {
        AudioController.Instance.StopSfxAll();
        yield return new WaitForSeconds(1f);

        foreach (AudioClip speak in finalSpeaks)
        {
            AudioController.Instance.Play(speak);
            // Waiting for the clip's length starts the next speech as this one ends, because Play
            // uses pitch 1 here.
            yield return new WaitForSeconds(speak.length);
        }

        yield return new WaitForSeconds(2f);

        // Each blink hides the eyes for 0.2 seconds with the sound; the pauses after the blinks
        // grow from 0.4 to 1.25 to 2 seconds.
        eyes.enabled = false;
        AudioController.Instance.Play(eyeSfx);
        yield return new WaitForSeconds(0.2f);
        eyes.enabled = true;
        yield return new WaitForSeconds(0.4f);

        eyes.enabled = false;
        AudioController.Instance.Play(eyeSfx);
        yield return new WaitForSeconds(0.2f);
        eyes.enabled = true;
        yield return new WaitForSeconds(1.25f);

        eyes.enabled = false;
        AudioController.Instance.Play(eyeSfx);
        yield return new WaitForSeconds(0.2f);
        eyes.enabled = true;
        yield return new WaitForSeconds(2f);

        SceneManager.LoadScene("MenuScene");
    }

}

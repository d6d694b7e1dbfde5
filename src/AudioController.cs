/*
 * Keeps one sound-effect player for the whole game. The first instance becomes the static
 * Instance, survives scene loads and builds a fixed pool of child AudioSources that Play hands out
 * in rotation; later copies destroy themselves. The volume is read from PlayerPrefs when the
 * object wakes, applied to every source, and written back when the application quits.
 */
using UnityEngine;

public class AudioController : MonoBehaviour
{
    public static AudioController Instance { get; private set; }

    public int MAXNUMBEROFSOUNDS;

    private AudioSource[] SFXSources;
    private int currentSource;
    private AudioClip testSfx;

    private float sfxVolumen = 1f;

    void Awake()
    {
            // Only the first object to wake claims Instance. A copy that arrives when a scene
            // loads again is destroyed, so the pool and the settings exist once.
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
                Application.targetFrameRate = 30;
                sfxVolumen = PlayerPrefs.GetFloat("sfxVolume", 1f);
                //implementacion de variables
                currentSource = 0;
                // The pool size comes from the inspector value and does not change afterwards, so
                // that many sounds at most can overlap.
                SFXSources = new AudioSource[MAXNUMBEROFSOUNDS];
                for (int i = 0; i < MAXNUMBEROFSOUNDS; i++)
                {
                    GameObject temp = new();
                    temp.name = "AudioSource";
                    temp.transform.parent = gameObject.transform;
                    SFXSources[i] = temp.AddComponent<AudioSource>();
                    SFXSources[i].volume = sfxVolumen;
                    SFXSources[i].playOnAwake = false;
                    SFXSources[i].loop = false;
                    // A spatialBlend of 0 makes each source fully 2D, so the position passed to
                    // Play moves the child object but does not change what is heard.
                    SFXSources[i].spatialBlend = 0;
                }
                testSfx = Resources.Load<AudioClip>("Sfx/testSfx");
            }
            else
            {
                Destroy(gameObject);
            }
    }

    void OnApplicationQuit()
    {
        PlayerPrefs.SetFloat("sfxVolume", sfxVolumen);
    }

    public int Play(AudioClip audioClip, float pitch = 1f, Vector3 position = new Vector3())
    {
        // The index advances before the clip is played, so with four sources successive calls use
        // 1, 2, 3, 0, 1 and the oldest sound is the one cut off.
        if (currentSource + 1 >= MAXNUMBEROFSOUNDS)
            currentSource = 0;
        else
            currentSource++;

        SFXSources[currentSource].pitch = pitch;
        SFXSources[currentSource].transform.position = position;
        SFXSources[currentSource].clip = audioClip;
        SFXSources[currentSource].Play();
        
        // The returned index can be passed to StopSfx. Because slots are reused in rotation, a
        // later Play may have taken the same slot.
        return currentSource;
    }

    public void StopSfx(int index)
    {
        // An index outside the pool is ignored instead of throwing.
        if (index >= 0 && index < MAXNUMBEROFSOUNDS)
        {
            SFXSources[index].Stop();
        }
    }

    public void StopSfxAll()
    {
        for (int i = 0; i < MAXNUMBEROFSOUNDS; i++)
        {
            SFXSources[i].Stop();
        }
    }

}

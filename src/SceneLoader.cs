/*
 * Logs a scene name and then loads that scene, replacing the current one.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
    public void LoadScene(string sceneName)
    {
        Debug.Log("loading: " + sceneName);

        SceneManager.LoadScene(sceneName);
    }

}

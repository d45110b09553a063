/*
 * Persistent frame rate monitor. Update keeps a smoothed frame time and the lowest frame rate
 * seen, two coroutines show the numbers on a label every half second and optionally log them, and
 * a scene load can reset the statistics. Only the first instance survives; later ones destroy
 * their object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour
{
    float deltaTime = 0.0f;
    float msec = 0.0f;
    float fps = 0.0f;

    [Tooltip("How often the game should output the current values to debuglog. set this to 0 to disable.")]
    public float FPSOutputFrequency = 1;

    float currentLowestFps = 60;

    float counter = 0;

    public bool resetOnSceneLoad = true;

    public Text viewLabel = null;

    private static FPSCounter instance;

    private void LevelWasLoaded(Scene scene, LoadSceneMode mode)
    {
        if (resetOnSceneLoad)
        {
            deltaTime = 0;
            currentLowestFps = 60;
        }
    }

    void Update()
    {
        // Moves 10% toward the latest frame time: from 0.016 with a 0.026 frame it becomes 0.017,
        // about 58.8 fps. Starting from 0, early readings run high, e.g. about 600 fps for a
        // steady 60 fps first frame.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;

        msec = deltaTime * 1000.0f;
        fps = 1.0f / deltaTime;

        counter += deltaTime;
        // About every 30 seconds of smoothed frame time the low is reset to the current rate, so
        // old dips expire.
        if (counter >= 30)
        {
            counter = 0;
            currentLowestFps = fps;
        }

        if (fps < currentLowestFps)
        {
            currentLowestFps = fps;
            Debug.Log("FPS Low peak: " + fps);
        }
    }

    IEnumerator UpdateView()
    {
        while (true)
        {
            viewLabel.text = string.Format("{0} ms\n{1} fps\n{2} Lowest", msec, fps, currentLowestFps);
            yield return new WaitForSeconds(0.5f);
        }
            
    }

    IEnumerator OutputFPS()
    {
        while (true)
        {
            Debug.Log(string.Format("{0} ms | {1} fps | {2} Lowest", msec, fps, currentLowestFps));
            yield return new WaitForSeconds(FPSOutputFrequency);
        }

    }

    void Awake()
    {
        if (instance)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(this);
        SceneManager.sceneLoaded += LevelWasLoaded;
    }

    void Start()
    {
        StartCoroutine(UpdateView());

        // Logging is decided once here; changing the frequency to or from 0 later does not start
        // or stop it.
        if(FPSOutputFrequency > 0f)
        {
            StartCoroutine(OutputFPS());
        }
    }

    void OnDestroy()
    {
        // Only the instance that subscribed unsubscribes; destroyed duplicates never did.
        if (instance == this)
        {
            SceneManager.sceneLoaded -= LevelWasLoaded;
        }
    }
}

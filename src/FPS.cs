/*
 * Shows a frames-per-second counter in the top-left corner. The value is recomputed about every
 * half second of real time from the number of frames counted since the last update.
 */
using UnityEngine;

public class FPS : MonoBehaviour
{
    float updateInterval = 0.5F;

    private float lastInterval; // Last interval end time
    private float frames = 0; // Frames over current interval
    private float fps; // Current FPS

    GUIStyle style = new GUIStyle();

    void Start()
    {
        style.normal.textColor = Color.green;
        style.fontSize = 18;
        lastInterval = Time.realtimeSinceStartup;
        frames = 0;
    }


    void OnGUI()
    {
        GUI.Label(new Rect(5, 5, 100, 50), "FPS:" + fps.ToString(), style);
    }


    void Update()
    {
        ++frames;
        float timeNow = Time.realtimeSinceStartup;
        if (timeNow > lastInterval + updateInterval)
        {
            // For example, 30 frames over 0.52 seconds give a reading of about 57.7.
            fps = frames / (timeNow - lastInterval);
            frames = 0;
            lastInterval = timeNow;
        }
    }
}

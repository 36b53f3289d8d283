using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This script should always be used with in Debug mode.
/// It measures and calculates FPS (Frames per second). It can also be hidden by hiding the parent object.
/// </summary>
public class FPS : MonoBehaviour
{
    //These components should always be ordered in the same structure. !IMPORTANT
    public GameObject FPSCounter;

    public Text FPSLabel;

    //The counters are private, because we don't need these elsewhere in our code/program.
    private float timer;
    private float frames;
    private float accum;

    public float updateInterval = 0.3f;

    /// <summary>
    /// This method is being ran every frame. It calculates the average FPS over each interval.
    /// </summary>
    void Update()
    {
        // timer starts at 0, so the first label update happens after a single frame.
        timer -= Time.deltaTime;
        // Dividing timeScale by the scaled deltaTime gives real frames per second for this frame.
        // The average is of per-frame rates, e.g. frames of 10 ms and 30 ms give 66.7, not 50.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        if ((timer) <= 0)
        {
            // Calculate the average FPS
            float fps = accum / frames;
            // Under 30 shows red, over 50 green, and 30 to 50 black.
            fps = Mathf.RoundToInt(fps);

            // Set the color according the FPS
            if (fps < 30)
            {
                FPSLabel.color = Color.red;
            }
            else if (fps > 50)
            {
                FPSLabel.color = Color.green;
            }
            else
            {
                FPSLabel.color = Color.black;
            }
            FPSLabel.text = "FPS: " + fps.ToString();
            timer = updateInterval;
            accum = 0.0f;
            frames = 0.0f;
        }
    }
}

/*
 * Shows the average frame rate over each updateInterval seconds of unscaled time on a label
 * colored red below 30, yellow below 50 and green otherwise.
 */
using UnityEngine;

public class HUDFPS : MonoBehaviour
{
    private float accum = 0, timeleft;
    private int frames = 0;
    
    void Start()
    {
        timeleft = updateInterval;
    }
    
    void Update()
    {
        timeleft -= Time.unscaledDeltaTime;
        // Averages the rates of single frames rather than dividing frames by elapsed time: frames
        // of 0.01 s and 0.03 s give (100 + 33.3) / 2 ≈ 66.7.
        accum += 1f / Time.unscaledDeltaTime;            
        ++frames;

        // Interval ended - update GUI text and start new interval
        if (timeleft <= 0.0)
        {
            var fps = accum / frames;
            var format = System.String.Format("{0:F2}", fps);
            fpsLabel.text = format;

            if(fps < 30)
            {
                fpsLabel.color = Color.red;
            } 
            else if(fps < 50)
            {
                fpsLabel.color = Color.yellow;
            } 
            else 
            {
                fpsLabel.color = Color.green;
            }

            timeleft = updateInterval;
            accum = 0.0F;
            frames = 0;
        }
    }

    public UILabel fpsLabel;

    public float updateInterval = 0.5F;
}

using System;
using UnityEngine;

// Be sure to add a instance of this script to a game object.

// Add this as a component to a game object in your scene to count the frame rate.
// Count calculations are updated twice a second, and frame time max tracking is updated
// data for the last 20 frames.

public class FpsCounter : MonoBehaviour
{
    private float mFrameCount = 0;		// Number of frames we've counted
    private float mFrameCountStartTime;	// Frame count start time

    private float mFps = 0;				// Frames per second

    private int mFrameTimeIndex;		// Index where the current frame time sample will be stored
    private float mFrameTimeMax;		// Maximum frame time in the last n frames
    private float[] mFrameTimes = new float[20];	// Array of frame times
    private float mLastFrameTotalTime;	// Last frame total time

    // Called when we are first created
    void Start()
    {
    }

    // Called every frame
    void Update()
    {
        // Track our frame rate (FPS)
        float currentTime = Time.realtimeSinceStartup;
        // mFrameCountStartTime starts at 0, so the first window runs from startup and the first
        // fps value appears after half a second.
        float timeDif = currentTime - mFrameCountStartTime;
        float minTimeToCalcFps = 0.5f;
        mFrameCount++;

        // The window must exceed 0.5 s. For example, 31 frames over 0.52 s gives about 59.6 fps.
        if (timeDif > minTimeToCalcFps)
        {
            mFrameCountStartTime = currentTime;		// Reset start time for next calculation
            mFps = mFrameCount / timeDif;			// Calculate Fps for set timeframe
            mFrameCount = 0;						// Reset counter
        }

        // Track our max frame time for the last n frames
        float lastFrameTime = currentTime - mLastFrameTotalTime;
        // The stamp is stored after the delta is taken. Because it starts at 0, the first sample
        // spans all time since startup and holds the max for 20 frames.
        mLastFrameTotalTime = currentTime;
        // The index advances before the write, so the 20 slots form a ring and the oldest sample
        // is overwritten.
        mFrameTimeIndex = (mFrameTimeIndex + 1) % mFrameTimes.Length;
        mFrameTimes[mFrameTimeIndex] = lastFrameTime;
        // The max is rescanned over all slots every frame, so a spike drops out once its slot is
        // overwritten.
        mFrameTimeMax = 0;
        foreach (float time in mFrameTimes)
            if (time > mFrameTimeMax)
                mFrameTimeMax = time;
    }

    // Called when we are needing to display GUI
    public void OnGUI()
    {
        // Position is the upper left corner of the box we are printing text in.
        float posX = 10; // Left edge
        float posY = 100; // Top edge

        GUI.Box(new Rect(posX, posY, 160, 50), string.Empty);
        GUI.Label(new Rect(posX + 2, posY + 2, 160, 30), "fps: " + mFps.ToString("F2"));
        GUI.Label(new Rect(posX + 2, posY + 30, 160, 60), "Max frame time: " + mFrameTimeMax.ToString("F3"));
    }
}

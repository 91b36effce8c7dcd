/*
 * Counts frames on a single persistent object created by Instance, skipping paused frames. While
 * measuring, Update refreshes m_CurrentFPS about every half second and keeps running totals.
 * EndFPSMeasurement divides those totals into an average, and StartFPSMeasurement must come first
 * to reset them.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour
{
    private static float UPDATE_PERIOD = 0.5f;

    static FPSCounter theInstance;

    int m_TotalFrames;
    bool measuring = false;

    int m_FramesThisPeriod;
    float m_TimeAccumulatedThisPeriod;
    float m_TotalTimeAccumulated;
	public int m_CurrentFPS;

    void Update()
    {
        if (measuring && !GameState.Instance().Paused())
        {
            m_TotalFrames++;
            m_FramesThisPeriod++;
            m_TimeAccumulatedThisPeriod += Time.deltaTime;
            m_TotalTimeAccumulated += Time.deltaTime;
            if (m_TimeAccumulatedThisPeriod > UPDATE_PERIOD)
            {
                // Example: 31 frames over 0.51 s gives 60.78, truncated to 60.
                m_CurrentFPS = (int)(m_FramesThisPeriod / m_TimeAccumulatedThisPeriod);
                m_TimeAccumulatedThisPeriod = 0;
                m_FramesThisPeriod = 0;
            }
        }
    }

    static public FPSCounter Instance()
    {
        if (theInstance == null)
        {
            GameObject g = new GameObject();
            g.name = "FPSCounter";
            GameObject.DontDestroyOnLoad(g);
            theInstance = g.AddComponent<FPSCounter>();
        }

        return theInstance;
    }

    public void StartFPSMeasurement()
    {
        m_TotalFrames = 0;
        m_TotalTimeAccumulated = 0f;
        m_TimeAccumulatedThisPeriod = 0f;
        measuring = true;
    }

    public float EndFPSMeasurement()
    {
        measuring = false;
        // With no unpaused frame since the start, this is 0/0 and returns NaN.
        float averageFPS = (float)m_TotalFrames / m_TotalTimeAccumulated;
		return averageFPS;
    }

    public void ReportFPSMeasurement(float averageFPS)
    {
		return;
    }


}

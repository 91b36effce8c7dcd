using UnityEngine;

public class FPS_Display : MonoBehaviour
{
	FPSCounter counter;
	public UILabel display;

    /// <summary>
    /// Instance() creates the counter if none exists yet.
    /// </summary>
    private void OnEnable()
    {
        counter = FPSCounter.Instance();
    }

    // Update is called once per frame
    void Update()
	{
		int fps = counter.m_CurrentFPS;
		display.text = fps.ToString();
	}

}

/*
 * Copies the sun pivot's current screen color into the main camera's ColorOverlay each frame while
 * the color has any alpha, and deactivates this object once alpha is zero, which through OnDisable
 * switches the overlay off.
 */
using UnityEngine;

public class ScreenFadeManager : MonoBehaviour
{
    private ColorOverlay overlayEffect;

    void Update()
    {
	    if(overlayEffect && GameState.Instance().sunPivot)
	    {
	    	Color fadeColor = GameState.Instance().sunPivot.GetCurrentScreenColor( GameState.Instance().sunPivot.defaultScreenFadeColor );
			if(fadeColor.a != 0.0f)
			{
				overlayEffect.color = fadeColor;
			}
			else
			{
				gameObject.SetActive(false);
			}
		}
    }

    void OnEnable()
    {
		if(overlayEffect == null)
		{
			overlayEffect = Camera.main.GetComponent<ColorOverlay>();
		}
		
		if(overlayEffect)
		{
			overlayEffect.enabled = true;
	        Update();
		}
    }
    void OnDisable()
    {
		if(overlayEffect)
		{
			overlayEffect.enabled = false;
		}
    }
}

// A small replacement for the NGUI UI library: a slider is a progress bar that the player drags.
public class UISlider : UIProgressBar
{
}

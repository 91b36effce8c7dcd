// A small replacement for the NGUI UI library: a tween jumps to its end value when played, and reports finished on its next frame.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	/// <summary>
	/// The tween whose onFinished list is running.
	/// </summary>
	public static UITweener current;

	public List<EventDelegate> onFinished = new List<EventDelegate>();

	bool mForward = true;

	/// <summary>
	/// Sets the value for factor 0 (from) to 1 (to).
	/// </summary>
	protected abstract void OnUpdate(float factor);

	public void AddOnFinished(EventDelegate.Callback callback)
	{
		EventDelegate.Add(onFinished, callback);
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	public void Play(bool forward)
	{
		mForward = forward;
		OnUpdate(forward ? 1f : 0f);
		enabled = true;
	}

	protected void Update()
	{
		OnUpdate(mForward ? 1f : 0f);
		enabled = false;
		UITweener prev = current;
		current = this;
		EventDelegate.Execute(onFinished);
		current = prev;
	}
}

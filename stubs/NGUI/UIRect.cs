// A small replacement for the NGUI UI library: the base of widgets and panels, which both have an alpha.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

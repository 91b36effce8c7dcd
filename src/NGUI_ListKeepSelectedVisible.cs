/*
 * Scrolls the nearest ancestor UIScrollView so a controller-selected widget inside it stays within
 * the panel's visible area. Start finds that scroll view once. Update acts whenever the selection
 * moves to a new object inside it, springing the panel by the offset the widget needs.
 */
using UnityEngine;

public class NGUI_ListKeepSelectedVisible : MonoBehaviour
{
	private GameObject mGO;
	private GameObject lastFollowed;
	
	private UIScrollView draggablePanel;

	private Transform mTrans;

	void Start()
	{
		mGO = gameObject;
		mTrans = transform;

		Transform t = transform;

		//travel up the tree to find the nearest UIScrollView
		while ( t )
		{
			draggablePanel = t.gameObject.GetComponent<UIScrollView>();
			t = t.transform.parent;

			if ( draggablePanel )
			{
				break;
			}
		}
	}
	
	void Update()
	{
		if ( enabled && mGO.activeInHierarchy && UICamera.selectedObject != null && UICamera.selectedObject != lastFollowed )
		{
			// if we have selected something outside of this UIScrollView, quit
			if ( !UICamera.selectedObject.transform.IsChildOf( draggablePanel.transform ) ) {
				return;
			}

			if ( UICamera.currentScheme == UICamera.ControlScheme.Touch )
			{
				return;
			}
			else if ( UICamera.currentScheme == UICamera.ControlScheme.Controller )
			{
			}
			else if ( UICamera.currentScheme == UICamera.ControlScheme.Mouse )
			{
				return;
			}


			Bounds b = NGUIMath.CalculateRelativeWidgetBounds( draggablePanel.transform, UICamera.selectedObject.transform );
			
			UIPanel panel = draggablePanel.GetComponent<UIPanel>();
			// The bounds are in the scroll view's space, so this offset is the shift that brings
			// the widget inside the panel's clip area.
			Vector3 pos = panel.CalculateConstrainOffset( b.min, b.max, true );

			if ( draggablePanel.movement == UIScrollView.Movement.Vertical )
			{
				pos.x = 0;
			}
			else if ( draggablePanel.movement == UIScrollView.Movement.Horizontal )
			{
				pos.y = 0;
			}

			if ( pos.sqrMagnitude > 0.000001f )
			{
				SpringPanel.Begin( panel.gameObject, panel.transform.localPosition + pos, 13f );
				// This is set only when the panel moves, so a selection already in view is checked
				// again each frame.
				lastFollowed = UICamera.selectedObject;
			}
		}
	}

	public void OnSelect( bool isSelected )
	{
	}

}

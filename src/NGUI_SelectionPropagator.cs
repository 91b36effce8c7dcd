/*
 * When selected, hands selection on to the first entry in objectList that is set and active in the
 * hierarchy.
 */
using UnityEngine;

public class NGUI_SelectionPropagator : MonoBehaviour
{
	public UIButtonKeys[] objectList;
	
	public void OnSelect( bool isSelected )
	{
		if ( isSelected == true )
		{
			for ( int i = 0; i < objectList.Length; i++ )
			{
				if ( objectList[i] && objectList[i].gameObject.activeInHierarchy )
				{
					NGUIManager.SetSelectedObject( objectList[i].gameObject );
					break;
				}
			}
		}
	}

}

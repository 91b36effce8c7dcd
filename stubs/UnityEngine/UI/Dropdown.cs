// Stands in for the Unity engine: UnityEngine.UI.Dropdown (the value is kept; a new value runs onValueChanged).
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Dropdown : MonoBehaviour
	{
		public class DropdownEvent : UnityEvent<int>
		{
		}

		readonly DropdownEvent m_OnValueChanged = new DropdownEvent();
		int m_Value;

		public DropdownEvent onValueChanged
		{
			get { return m_OnValueChanged; }
		}

		public int value
		{
			get { return m_Value; }
			set
			{
				if (value == m_Value)
				{
					return;
				}
				m_Value = value;
				m_OnValueChanged.Invoke(m_Value);
			}
		}
	}
}

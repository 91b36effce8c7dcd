// Stands in for the Unity engine: UnityEngine.UI.Dropdown (the value and options are kept; a new value runs onValueChanged).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable
	{
		public class OptionData
		{
			public string text;

			public OptionData() { }
			public OptionData(string text) { this.text = text; }
		}

		public class DropdownEvent : UnityEvent<int>
		{
		}

		List<OptionData> m_Options = new List<OptionData>();
		DropdownEvent m_OnValueChanged = new DropdownEvent();
		int m_Value;

		public List<OptionData> options
		{
			get { return m_Options; }
			set { m_Options = value; }
		}

		public DropdownEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		/// <summary>Kept within the options when there are some; a change runs onValueChanged.</summary>
		public int value
		{
			get { return m_Value; }
			set
			{
				int v = m_Options.Count > 0 ? Mathf.Clamp(value, 0, m_Options.Count - 1) : value;
				if (v == m_Value)
				{
					return;
				}
				m_Value = v;
				m_OnValueChanged.Invoke(m_Value);
			}
		}

		public void AddOptions(List<string> options)
		{
			foreach (string s in options)
			{
				m_Options.Add(new OptionData(s));
			}
		}

		public void ClearOptions()
		{
			m_Options.Clear();
			m_Value = 0;
		}

		public void RefreshShownValue()
		{
		}
	}
}

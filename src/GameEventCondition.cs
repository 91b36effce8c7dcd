using System;
using System.Globalization;
using System.Xml.Serialization;

/// <summary>
/// Compares a game variable (GameState.GetGameVar) with a number, e.g. "region" GreaterOrEqual 3.
/// </summary>
[Serializable]
public class GameEventCondition
{
	[XmlAttribute("variableName")]
	public string variableName = "";

	[XmlAttribute("compareType")]
	public CompareType compareType = CompareType.Equal;

	[XmlAttribute("numberValue")]
	public float numberValue = 0.0f;

	public GameEventCondition()
	{
	}

	/// <summary>
	/// A variable that has not been set fails every comparison.
	/// </summary>
	public bool Evaluate()
	{
		object var = GameState.Instance().GetGameVar(variableName);
		if (var == null)
		{
			return false;
		}

		float value = Convert.ToSingle(var, CultureInfo.InvariantCulture);
		switch (compareType)
		{
			case CompareType.Equal:
				return value == numberValue;
			case CompareType.NotEqual:
				return value != numberValue;
			case CompareType.Less:
				return value < numberValue;
			case CompareType.LessOrEqual:
				return value <= numberValue;
			case CompareType.Greater:
				return value > numberValue;
			case CompareType.GreaterOrEqual:
				return value >= numberValue;
		}
		return false;
	}
}

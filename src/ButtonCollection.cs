/*
 * Maps button ids to ButtonInfo records that each hold four neighbour ids, so directional HUD
 * input can move from one button to the next. FindButton first rewrites an id through an optional
 * special-case table and then looks it up. GetTransitionButton resolves a neighbour through
 * FindButton, so the translation applies to transition targets too.
 */
using UnityEngine;
using System.Collections.Generic;


public class ButtonInfo
{
  public string id;

  /// <summary>
  /// Indexed by (int)HUDInputDirection. A null entry means there is no neighbour in that direction.
  /// </summary>
  public string[] mTransitions = new string[4];
}

public class ButtonCollection
{
  public string name;

  public Dictionary<string, ButtonInfo> buttons = new Dictionary<string, ButtonInfo>();

  Dictionary<string, string> specialCaseTranslation = new Dictionary<string, string>();

  public ButtonInfo FindButton(string id)
  {
    if (id == null)
    {
      Debug.LogError("FindButton passed null id");
      return null;
    }

    // The translation is applied once and is not chained, so a target that is itself translated is
    // used as written.
    if (specialCaseTranslation.ContainsKey(id))
    {
      id = specialCaseTranslation[id];
    }

    if (buttons.ContainsKey(id))
    {
      return buttons[id];
    }

    return null;
  }

  public ButtonInfo GetTransitionButton(ButtonInfo current, HUDInputDirection dir)
  {
    // current must not be null.
    string targetButtonName = current.mTransitions[(int)dir];

    if (targetButtonName != null)
    {
      ButtonInfo newButton = FindButton(targetButtonName);

      return newButton;
    }

    // Don't wrap around to other side!
    return null;
  }

  public void AddButton(string id, string upTransition, string downTransition, string leftTransition, string rightTransition)
  {
    ButtonInfo newButton = new ButtonInfo();
    newButton.id = id;
    newButton.mTransitions[(int)HUDInputDirection.Up] = upTransition;
    newButton.mTransitions[(int)HUDInputDirection.Down] = downTransition;
    newButton.mTransitions[(int)HUDInputDirection.Left] = leftTransition;
    newButton.mTransitions[(int)HUDInputDirection.Right] = rightTransition;
    // Dictionary.Add throws if id is already registered.
    buttons.Add(id, newButton);
  }

  public void SetSpecialCaseTranslation(string id, string targetButton)
  {
    if (specialCaseTranslation.ContainsKey(id))
    {
      specialCaseTranslation[id] = targetButton;
    }
    else
    {
      specialCaseTranslation.Add(id, targetButton);
    }
  }
}

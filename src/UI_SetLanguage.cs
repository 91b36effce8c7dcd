/*
 * Links a UI Dropdown to the I2 Localization language setting: enabling it selects the current
 * language's index and subscribes, and choosing an entry sets that language. The dropdown's
 * options must be in the same order as GetAllLanguages.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using I2.Loc;

public class UI_SetLanguage : MonoBehaviour
{
    List<string> languages;

    void OnEnable()
    {
        var dropdown = GetComponent<Dropdown>();
        if (dropdown == null) return;

        var curLanguage = LocalizationManager.CurrentLanguage;

        if (LocalizationManager.Sources.Count == 0)
           LocalizationManager.UpdateSources();

        languages = LocalizationManager.GetAllLanguages();

        // Highlight the active language
        int langIndex = 0;
        // If the current language is not in the list, index 0 is kept.
        for (int i = 0; i < languages.Count; ++i)
            if (languages[i] == curLanguage)
                langIndex = i;
        
        dropdown.value = langIndex;
        
        // Removing before adding keeps repeated enables from stacking duplicate handlers.
        dropdown.onValueChanged.RemoveListener(OnValueChanged);
        dropdown.onValueChanged.AddListener(OnValueChanged);
    }

    void OnValueChanged(int index)
    {
        var dropdown = GetComponent<Dropdown>();
        // A negative index is forced to 0 and written back to the dropdown.
        if (index < 0)
        {
            index = 0;
            dropdown.value = index;
        }
        LocalizationManager.CurrentLanguage = languages[index];
    }
}

/*
 * Binds an increment button, a decrement button and a value display to one user setting. Refresh
 * resolves the setting from the graphics, audio or custom store according to settingsType. Each
 * button is enabled only while the setting is unlocked and has steps left in its direction. The
 * value appears either as text or by activating one of several prepared Text objects, and
 * Increment and Decrement change the setting and then refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using Torviza.Settings;
using SBM.UI.Utilities.Focus;

namespace SBM.UI.Components
{
public class UIUserSetting : MonoBehaviour
{
    [SerializeField]
    private Text settingValue;

    [SerializeField]
    private bool seperateTextPerValue;

    [SerializeField]
    private Text[] textsForEachValue;

    [SerializeField]
    private UIFocusable buttonDecrement;

    [SerializeField]
    private UIFocusable buttonIncrement;

    [SerializeField]
    private SettingsType settingsType;

    [SerializeField]
    private GraphicsSetting graphicsSettingType;

    [SerializeField]
    private AudioSetting audioSettingType;

    [SerializeField]
    private CustomSettingValueType customSettingType;

    [SerializeField]
    private string customSettingName;

    [SerializeField]
    private string customSettingKey;

    [SerializeField]
    private int customSettingDefaultValue_Int;

    [SerializeField]
    private bool customSettingDefaultValue_Bool;

    private Setting setting;

    private void OnEnable()
    {
        Refresh();
    }

    public void Refresh()
    {
        switch (settingsType)
        {
            case SettingsType.Graphics:
                setting = Settings.Graphics.Get(graphicsSettingType);
                break;
            case SettingsType.Audio:
                setting = Settings.Audio.Get(audioSettingType);
                break;
            case SettingsType.Custom:
                // A custom setting is registered with its default only on this component's first
                // Refresh, then read back by key on every call.
                if (setting == null) //only initialize once
                {
                    switch (customSettingType)
                    {
                        case CustomSettingValueType.Int:
                            setting = Settings.Custom.InitializeCustomSetting(customSettingName, customSettingKey, customSettingDefaultValue_Int);
                            break;
                        case CustomSettingValueType.Bool:
                            setting = Settings.Custom.InitializeCustomSetting(customSettingName, customSettingKey, customSettingDefaultValue_Bool);
                            break;
                    }
                }

                setting = Settings.Custom.Get(customSettingKey);
                break;
        }

        // iDecrements holds the remaining increments and gates buttonIncrement; iIncrements holds
        // the remaining decrements, gates buttonDecrement and selects the value text.
        int iDecrements = setting.GetRemainingIncrements();
        int iIncrements = setting.GetRemainingDecrements();
        bool isLocked = setting.IsLocked();

        buttonIncrement.SubmitAllowed = iDecrements > 0 && isLocked == false;
        buttonDecrement.SubmitAllowed = iIncrements > 0 && isLocked == false;

        if (seperateTextPerValue)
        {
            foreach (var t in textsForEachValue)
            {
                t.gameObject.SetActive(false);
            }

            // The active Text is the one whose index equals the remaining decrements; with 2 left,
            // element 2 is shown. textsForEachValue therefore needs an entry for every possible
            // count.
            textsForEachValue[iIncrements].gameObject.SetActive(true);
        }
        else
        {
            settingValue.text = setting.GetStringValue();
        }
    }

    public void Increment()
    {
        setting.Increment();
        Refresh();
    }

    public void Decrement()
    {
        setting.Decrement();
        Refresh();
    }
}
}

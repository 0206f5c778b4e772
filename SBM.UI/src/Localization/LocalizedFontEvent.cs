/*
 * Swaps the Text component's font to match the selected locale. Start checks that a Text component
 * and a localized font exist, subscribes to locale changes and applies the font once. Each locale
 * change loads the locale's font asset asynchronously and assigns it when the load finishes,
 * logging an error if the result is null.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace SBM.UI.Localization
{
  public class LocalizedFontEvent : LocalizedMonoBehaviour
  {
    [System.Serializable]
    public class LocalizedFont : LocalizedAsset<Font> { }

    [SerializeField]
    private LocalizedFont localizedFont = null;

    private Text textComponent;

    private void Start()
    {
      // Get the Text component
      textComponent = GetComponent<Text>();

      if (textComponent == null)
      {
        Debug.LogError("No Text component found on the GameObject.");
        return;
      }

      if (localizedFont == null)
      {
        Debug.LogError("No localized font assigned to the FontLocalizer.");
        return;
      }

      // Subscribe to locale change event
      LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;

      // Update font initially
      UpdateFont();
    }

    private void OnDestroy()
    {
      // Unsubscribe from locale change event
      LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    private void OnLocaleChanged(UnityEngine.Localization.Locale locale)
    {
      // Update font when locale changes
      UpdateFont();
    }

    private async void UpdateFont()
    {
      if (textComponent != null && localizedFont != null)
      {
        AsyncOperationHandle<Font> fontAssetOperation = localizedFont.LoadAssetAsync();

        // Control returns to the caller here; the font is only assigned after the asset load
        // finishes.
        await fontAssetOperation.Task;

        Font font = fontAssetOperation.Result;

        if (font != null)
        {
          textComponent.font = font;
        }
        else
        {
          Debug.LogError("Font asset not found in the localized font.");
        }
      }
    }
  }
}

/*
 * Declares enums naming setting categories, audio and graphics settings, shadow quality levels and
 * custom value kinds, plus a change-notification delegate.
 */
namespace Torviza.Settings
{
    public enum AudioSetting
    {
        MusicVolume,
        SoundVolume
    }

    public enum CustomSettingValueType
    {
        Int,
        Bool
    }

    public enum GraphicsSetting
    {
        Resolution,
        Fullscreen,
        Antialiasing,
        VSync,
        FrameLimit,
        ShadowQuality,
        ShadowResolution,
        AmbientOcclusion
    }
    
    /// <summary>
    /// The in modifier makes T contravariant, so a handler written for a base type can be used for
    /// a derived one.
    /// </summary>
    public delegate void OnSettingChanged<in T>(T newValue, string newStringValue);
    public enum SettingsType { Graphics, Audio, Controller, Custom }

    public enum ShadowQualitySetting
    {
        Off,
        Low,
        Medium,
        High,
        VeryHigh
    }
}

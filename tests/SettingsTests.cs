using Torviza.Settings;
using Torviza.Settings.Exceptions;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        [Fact]
        public void StepsPersistsAndTellsOfChanges()
        {
            EngineHost.Reset();
            var music = Settings.Audio.MusicVolume;
            music.Set(50);
            string told = null;
            OnSettingChanged<int> listener = (v, s) => told = s;
            music.OnChanged += listener;
            music.Increment();
            music.OnChanged -= listener;

            Assert.Equal(51, music.GetValue());
            Assert.Equal("51", told);
            Assert.Same(music, Settings.Audio.Get(AudioSetting.MusicVolume));

            // A restart creates the setting anew and reads the stored value back.
            var afterRestart = new Setting<int>("Music Volume", "MusicVolume", new SettingValues<int>(new[] { 0, 51, 100 }), 100);
            Assert.Equal(51, afterRestart.GetValue());
        }

        [Fact]
        public void StepsStopAtTheEndsAndRefuseUnknownValues()
        {
            EngineHost.Reset();
            var aa = Settings.Graphics.Antialiasing;
            aa.Set(8);
            aa.Increment();
            Assert.Equal(8, aa.GetValue());
            Assert.Equal(0, aa.GetRemainingIncrements());
            Assert.Equal(3, aa.GetRemainingDecrements());
            Assert.Equal("8x", aa.GetStringValue());
            Assert.Throws<InvalidSettingException>(() => aa.Set(3));
            Assert.Throws<SettingKeyNotFoundException>(() => Settings.Graphics.Get((GraphicsSetting)99));
        }

        [Fact]
        public void GraphicsValuesReachTheEngine()
        {
            EngineHost.Reset();
            Settings.Graphics.Antialiasing.Set(4);
            Settings.Graphics.ShadowQuality.Set(ShadowQualitySetting.Off);
            Settings.Graphics.VSync.Set(0);
            Settings.Graphics.FrameLimit.Set(60);
            Assert.Equal(4, QualitySettings.antiAliasing);
            Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);
            Assert.Equal(60, Application.targetFrameRate);
            Assert.False(Settings.Graphics.FrameLimit.IsLocked());

            // The frame limit has no effect while VSync is on, so it is locked.
            Settings.Graphics.VSync.Set(1);
            Assert.True(Settings.Graphics.FrameLimit.IsLocked());
        }

        [Fact]
        public void CustomSettingsAreMadeOnceAndAbsentKeysGiveNull()
        {
            EngineHost.Reset();
            Assert.Null(Settings.Custom.Get("test.absent"));
            var made = Settings.Custom.InitializeCustomSetting("Test", "test.flag", true);
            Assert.Same(made, Settings.Custom.InitializeCustomSetting("Test", "test.flag", false));
            Assert.True(((Setting<bool>)Settings.Custom.Get("test.flag")).GetValue());
        }
    }
}

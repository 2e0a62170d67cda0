/*
 * Tests GameSettings.LoadFromIniSection on sections built in memory with the Section helper. The
 * tests check that numbered keys set values and flags, that an unparsable value leaves the
 * default, and that the padmode entry sets its six flags only when all six values are present.
 */
using System.Collections.ObjectModel;
using Xunit;

namespace VelriRel.Tests
{
    public class GameSettingsTests
    {
        /// <summary>
        /// Wraps the given key/value pairs as one IniSection, keeping their order.
        /// </summary>
        private static IniSection Section(params (string Key, string Value)[] pairs)
        {
            // Built the way GameSettingsManager.LoadGameSettings builds it.
            var settings = new ObservableCollection<Setting>();
            foreach (var (key, value) in pairs)
            {
                settings.Add(new Setting(key, value));
            }
            return new IniSection { SectionName = "ffxi.registry", Settings = settings };
        }

        [Fact]
        public void LoadFromIniSection_AppliesValuesFlagsAndKeepsUnparsable()
        {
            var gameSettings = new GameSettings();

            gameSettings.LoadFromIniSection(Section(
                ("0001", "800"),
                ("0002", "abc"),
                ("0007", "2"),
                ("0017", "1")));

            Assert.Equal(800, gameSettings.GameWidth);
            // The "abc" value for "0002" cannot be parsed, so GameHeight keeps the 1080 that a
            // fresh GameSettings has.
            Assert.Equal(1080, gameSettings.GameHeight);
            Assert.False(gameSettings.SoundEnabled);
            Assert.True(gameSettings.BumpMapping);
        }

        [Fact]
        public void LoadFromIniSection_PadModeSetsSixFlagsOnlyWhenComplete()
        {
            var gameSettings = new GameSettings();

            // The six comma-separated values map in order to gamepad, force feedback, slider, hat
            // switch, inactive use and XInput.
            gameSettings.LoadFromIniSection(Section(("padmode000", "0,1,1,1,1,0")));

            Assert.False(gameSettings.GamepadEnabled);
            Assert.True(gameSettings.ForceFeedbackEnabled);
            Assert.True(gameSettings.SliderEnabled);
            Assert.True(gameSettings.HatSwitchEnabled);
            Assert.True(gameSettings.GamepadWhenInactiveEnabled);
            Assert.False(gameSettings.XInputEnabled);

            // A five-value entry is ignored entirely, so every flag keeps the value from the
            // previous load.
            gameSettings.LoadFromIniSection(Section(("padmode000", "1,0,0,0,1")));

            Assert.False(gameSettings.GamepadEnabled);
            Assert.True(gameSettings.ForceFeedbackEnabled);
            Assert.False(gameSettings.XInputEnabled);
        }
    }
}

/*
 * Holds the game's options as observable properties and moves them between those properties and
 * the [ffxi.registry] section of continuum.ini. LoadGameSettings, in the nested manager, parses
 * the section's key = value lines into an IniSection and passes it to LoadFromIniSection.
 * LoadFromIniSection maps numbered keys to properties and splits padmode000 into six gamepad
 * flags. SaveGameSettings goes the other way: it turns booleans into 1 or 0, rebuilds the
 * padmode000 list and merges every value into the file's existing lines. Both directions work on
 * one GameSettings instance, and loading does nothing until InstallPath names an existing
 * directory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace VelriRel
{
    public class GameSettings : INotifyPropertyChanged
    {
        #region Private Fields
        /// <summary>
        /// These initial values are what a property keeps when the file lacks its key or holds text
        /// for it that does not parse.
        /// </summary>
        private string _installPath = string.Empty;
        private int _gameWidth = Constants.DEFAULT_GAME_WIDTH;
        private int _gameHeight = Constants.DEFAULT_GAME_HEIGHT;
        private int _backgroundWidth = Constants.DEFAULT_BACKGROUND_WIDTH;
        private int _backgroundHeight = Constants.DEFAULT_BACKGROUND_HEIGHT;
        private int _menuWidth = Constants.DEFAULT_MENU_WIDTH;
        private int _menuHeight = Constants.DEFAULT_MENU_HEIGHT;
        private bool _soundEnabled = true;
        private bool _soundAlwaysOn = false;
        private int _maxSounds = 12;
        private bool _hardwareMouse = true;
        private int _imeMode = 1;
        private int _windowMode = 1;
        private bool _maintainAspectRatio = true;
        private int _environmentAnimations = 2;
        private bool _bumpMapping = true;
        private bool _graphicsStabilization = false;
        private int _textureCompression = 2;
        private int _mapCompression = 1;
        private int _fontCompression = 2;
        private double _gammaBase = 1.0;
        private bool _enable3DLcd = false;

        // PadMode000 settings
        private bool _gamepadEnabled = true;
        private bool _forceFeedbackEnabled = false;
        private bool _sliderEnabled = false;
        private bool _hatSwitchEnabled = false;
        private bool _gamepadWhenInactiveEnabled = false;
        private bool _xInputEnabled = true;
        #endregion

        #region Public Properties
        public bool GamepadEnabled
        {
            get { return _gamepadEnabled; }
            // The six pad flags are filled together by ParsePadModeSettings and written together
            // as padmode000, in the order they are declared here.
            set { _gamepadEnabled = value; OnPropertyChanged(nameof(GamepadEnabled)); }
        }

        public bool ForceFeedbackEnabled
        {
            get { return _forceFeedbackEnabled; }
            set { _forceFeedbackEnabled = value; OnPropertyChanged(nameof(ForceFeedbackEnabled)); }
        }

        public bool SliderEnabled
        {
            get { return _sliderEnabled; }
            set { _sliderEnabled = value; OnPropertyChanged(nameof(SliderEnabled)); }
        }

        public bool HatSwitchEnabled
        {
            get { return _hatSwitchEnabled; }
            set { _hatSwitchEnabled = value; OnPropertyChanged(nameof(HatSwitchEnabled)); }
        }

        public bool GamepadWhenInactiveEnabled
        {
            get { return _gamepadWhenInactiveEnabled; }
            set { _gamepadWhenInactiveEnabled = value; OnPropertyChanged(nameof(GamepadWhenInactiveEnabled)); }
        }

        public bool XInputEnabled
        {
            get { return _xInputEnabled; }
            set { _xInputEnabled = value; OnPropertyChanged(nameof(XInputEnabled)); }
        }

        /// <summary>
        /// InstallPath is never taken from the file. It chooses which file the manager reads and
        /// writes, and it is written out under key 0042.
        /// </summary>
        public string InstallPath
        {
            get => _installPath;
            set { _installPath = value; OnPropertyChanged(nameof(InstallPath)); }
        }

        public int GameWidth
        {
            get => _gameWidth;
            set { _gameWidth = value; OnPropertyChanged(nameof(GameWidth)); }
        }

        public int GameHeight
        {
            get => _gameHeight;
            set { _gameHeight = value; OnPropertyChanged(nameof(GameHeight)); }
        }

        public int BackgroundWidth
        {
            get => _backgroundWidth;
            set { _backgroundWidth = value; OnPropertyChanged(nameof(BackgroundWidth)); }
        }

        public int BackgroundHeight
        {
            get => _backgroundHeight;
            set { _backgroundHeight = value; OnPropertyChanged(nameof(BackgroundHeight)); }
        }

        public int MenuWidth
        {
            get => _menuWidth;
            set { _menuWidth = value; OnPropertyChanged(nameof(MenuWidth)); }
        }

        public int MenuHeight
        {
            get => _menuHeight;
            set { _menuHeight = value; OnPropertyChanged(nameof(MenuHeight)); }
        }

        public bool SoundEnabled
        {
            get => _soundEnabled;
            set { _soundEnabled = value; OnPropertyChanged(nameof(SoundEnabled)); }
        }

        public bool SoundAlwaysOn
        {
            get => _soundAlwaysOn;
            set { _soundAlwaysOn = value; OnPropertyChanged(nameof(SoundAlwaysOn)); }
        }

        public int MaxSounds
        {
            get => _maxSounds;
            set { _maxSounds = value; OnPropertyChanged(nameof(MaxSounds)); }
        }

        public bool HardwareMouse
        {
            get => _hardwareMouse;
            set { _hardwareMouse = value; OnPropertyChanged(nameof(HardwareMouse)); }
        }

        public int ImeMode
        {
            get => _imeMode;
            set { _imeMode = value; OnPropertyChanged(nameof(ImeMode)); }
        }

        public int WindowMode
        {
            get => _windowMode;
            set { _windowMode = value; OnPropertyChanged(nameof(WindowMode)); }
        }

        public bool MaintainAspectRatio
        {
            get => _maintainAspectRatio;
            set { _maintainAspectRatio = value; OnPropertyChanged(nameof(MaintainAspectRatio)); }
        }

        public int EnvironmentAnimations
        {
            get => _environmentAnimations;
            set { _environmentAnimations = value; OnPropertyChanged(nameof(EnvironmentAnimations)); }
        }

        public bool BumpMapping
        {
            get => _bumpMapping;
            set { _bumpMapping = value; OnPropertyChanged(nameof(BumpMapping)); }
        }

        public bool GraphicsStabilization
        {
            get => _graphicsStabilization;
            set { _graphicsStabilization = value; OnPropertyChanged(nameof(GraphicsStabilization)); }
        }

        public int TextureCompression
        {
            get => _textureCompression;
            set { _textureCompression = value; OnPropertyChanged(nameof(TextureCompression)); }
        }

        public int MapCompression
        {
            get => _mapCompression;
            set { _mapCompression = value; OnPropertyChanged(nameof(MapCompression)); }
        }

        public int FontCompression
        {
            get => _fontCompression;
            set { _fontCompression = value; OnPropertyChanged(nameof(FontCompression)); }
        }

        /// <summary>
        /// Parsed and written with the current culture's number format, because neither
        /// double.TryParse nor ToString is given a format provider.
        /// </summary>
        public double GammaBase
        {
            get => _gammaBase;
            set { _gammaBase = value; OnPropertyChanged(nameof(GammaBase)); }
        }

        public bool Enable3DLcd
        {
            get => _enable3DLcd;
            set { _enable3DLcd = value; OnPropertyChanged(nameof(Enable3DLcd)); }
        }
        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised by every setter on each assignment, whether or not the value changed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Settings Management
        /// <summary>
        /// Key matching is ordinal and case-sensitive, so PADMODE000 is not recognized. A value
        /// that fails to parse leaves its property as it was, and keys not listed, such as 0045 or
        /// padsin000, are ignored. For the 0/1 flags, only 1 gives true; 2 or -1 give false.
        /// </summary>
        public void LoadFromIniSection(IniSection section)
        {
            // Settings apply in collection order, so a repeated key ends with its last parsable
            // value.
            foreach (var setting in section.Settings)
            {
                switch (setting.Key)
                {
                    case "0001":
                        if (int.TryParse(setting.Value, out int width))
                            GameWidth = width;
                        break;
                    case "0002":
                        if (int.TryParse(setting.Value, out int height))
                            GameHeight = height;
                        break;
                    case "0003":
                        if (int.TryParse(setting.Value, out int bgWidth))
                            BackgroundWidth = bgWidth;
                        break;
                    case "0004":
                        if (int.TryParse(setting.Value, out int bgHeight))
                            BackgroundHeight = bgHeight;
                        break;
                    case "0007":
                        if (int.TryParse(setting.Value, out int soundEnabled))
                            SoundEnabled = soundEnabled == 1;
                        break;
                    case "0011":
                        if (int.TryParse(setting.Value, out int envAnim))
                            EnvironmentAnimations = envAnim;
                        break;
                    case "0017":
                        if (int.TryParse(setting.Value, out int bumpMap))
                            BumpMapping = bumpMap == 1;
                        break;
                    case "0018":
                        if (int.TryParse(setting.Value, out int texComp))
                            TextureCompression = texComp;
                        break;
                    case "0019":
                        if (int.TryParse(setting.Value, out int mapComp))
                            MapCompression = mapComp;
                        break;
                    case "0021":
                        if (int.TryParse(setting.Value, out int hwMouse))
                            HardwareMouse = hwMouse == 1;
                        break;
                    case "0028":
                        if (double.TryParse(setting.Value, out double gamma))
                            GammaBase = gamma;
                        break;
                    case "0029":
                        if (int.TryParse(setting.Value, out int maxSnd))
                            MaxSounds = maxSnd;
                        break;
                    case "0030":
                        if (int.TryParse(setting.Value, out int lcdMode))
                            Enable3DLcd = lcdMode == 1;
                        break;
                    case "0034":
                        if (int.TryParse(setting.Value, out int winMode))
                            WindowMode = winMode;
                        break;
                    case "0035":
                        if (int.TryParse(setting.Value, out int soundAlways))
                            SoundAlwaysOn = soundAlways == 1;
                        break;
                    case "0036":
                        if (int.TryParse(setting.Value, out int fontComp))
                            FontCompression = fontComp;
                        break;
                    case "0037":
                        if (int.TryParse(setting.Value, out int menuWidth))
                            MenuWidth = menuWidth;
                        break;
                    case "0038":
                        if (int.TryParse(setting.Value, out int menuHeight))
                            MenuHeight = menuHeight;
                        break;
                    case "0039":
                        if (int.TryParse(setting.Value, out int ime))
                            ImeMode = ime;
                        break;
                    case "0040":
                        if (int.TryParse(setting.Value, out int graphStab))
                            GraphicsStabilization = graphStab == 1;
                        break;
                    case "0042":
                        // Assigning InstallPath to itself only raises PropertyChanged; the path
                        // stored in the file is discarded.
                        InstallPath = InstallPath; // Keep existing install path
                        break;
                    case "0044":
                        if (int.TryParse(setting.Value, out int aspect))
                            MaintainAspectRatio = aspect == 1;
                        break;
                    case "padmode000":
                        ParsePadModeSettings(setting.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// Each of the first six comma-separated parts must be exactly "1" to set its flag, and no
        /// trimming is done: in "1, 1,0,0,0,1" the second part is " 1", so that flag becomes false.
        /// Fewer than six parts change nothing, and parts after the sixth are ignored.
        /// </summary>
        private void ParsePadModeSettings(string padmodeValue)
        {
            try
            {
                // Expected format: "1,0,0,0,0,1" (6 comma-separated values)
                var padmodeParts = padmodeValue.Split(',');

                if (padmodeParts.Length >= 6)
                {
                    GamepadEnabled = padmodeParts[0] == "1";
                    ForceFeedbackEnabled = padmodeParts[1] == "1";
                    SliderEnabled = padmodeParts[2] == "1";
                    HatSwitchEnabled = padmodeParts[3] == "1";
                    GamepadWhenInactiveEnabled = padmodeParts[4] == "1";
                    XInputEnabled = padmodeParts[5] == "1";
                }
            }
            catch (Exception)
            {
                // If parsing fails, keep default values
            }
        }
        
        /// <summary>
        /// Bound to one GameSettings instance at construction. Both methods report failures through
        /// message boxes instead of throwing to the caller.
        /// </summary>
        public class GameSettingsManager
        {
            private readonly GameSettings _gameSettings;

            public GameSettingsManager(GameSettings gameSettings)
            {
                _gameSettings = gameSettings;
            }

            public void LoadGameSettings()
            {
                try
                {
                    // An empty or nonexistent install path returns quietly with no message, unlike
                    // a missing config file below.
                    if (string.IsNullOrEmpty(_gameSettings.InstallPath) ||
                        !Directory.Exists(_gameSettings.InstallPath))
                    {
                        return;
                    }

                    // Loading asks Utilities.GetConfigPath for the file, whereas SaveGameSettings
                    // builds its own path from InstallPath.
                    string configPath = Utilities.GetConfigPath(_gameSettings.InstallPath);
                    if (!File.Exists(configPath))
                    {
                        MessageBox.Show($"Config file not found at: {configPath}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    if (File.Exists(configPath))
                    {
                        var lines = File.ReadAllLines(configPath);
                        bool inFfxiSection = false;
                        var settings = new List<Setting>();

                        foreach (var line in lines)
                        {
                            var trimmedLine = line.Trim();

                            // The header must match exactly after trimming, including case.
                            if (trimmedLine == "[ffxi.registry]")
                            {
                                inFfxiSection = true;
                                continue;
                            }

                            // Reading stops at the first bracketed line after the section, so only
                            // the first [ffxi.registry] block is loaded, while SaveGameSettings
                            // rewrites keys in every such block.
                            if (inFfxiSection && trimmedLine.StartsWith("["))
                            {
                                break;
                            }

                            if (inFfxiSection && !string.IsNullOrWhiteSpace(trimmedLine))
                            {
                                // Splitting at the first '=' lets values contain '='; lines
                                // without one are dropped. For example, "0001 = 1024" becomes key
                                // 0001 with value 1024.
                                var parts = trimmedLine.Split(new[] { '=' }, 2);
                                if (parts.Length == 2)
                                {
                                    settings.Add(new Setting(parts[0].Trim(), parts[1].Trim()));
                                }
                            }
                        }

                        // The pairs keep file order, so when LoadFromIniSection applies them a
                        // duplicated key ends with its later value.
                        var section = new IniSection
                        {
                            SectionName = "ffxi.registry",
                            Settings = new System.Collections.ObjectModel.ObservableCollection<Setting>(settings)
                        };

                        _gameSettings.LoadFromIniSection(section);
                    }
                    else
                    {
                        MessageBox.Show($"Config file not found at: {configPath}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                catch (Exception ex)
                {
                    // Read or parse errors are shown to the user and are not rethrown.
                    MessageBox.Show($"Error loading settings: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            /// <summary>
            /// Every option is written under the key LoadFromIniSection reads it from; lines outside
            /// [ffxi.registry] and unknown keys are copied through unchanged. The file is looked
            /// for under config/boot in the install path first, then in the same place under its
            /// parent.
            /// </summary>
            public void SaveGameSettings()
            {
                try
                {
                    // Locate continuum.ini. Check config/boot first, then fall back to the parent directory.
                    string configPath = Path.Combine(_gameSettings.InstallPath, "config", "boot", "continuum.ini");
                    // The fallback is taken whenever the first file is absent, so a new file is
                    // created under the parent's config/boot folder rather than the install
                    // path's. For install path A\B the first try is A\B\config\boot\continuum.ini,
                    // then A\config\boot\continuum.ini.
                    if (!File.Exists(configPath))
                    {
                        configPath = Path.Combine(Directory.GetParent(_gameSettings.InstallPath).FullName, "config", "boot", "continuum.ini");
                    }

                    // Ensure the parent directory exists
                    string configDir = Path.GetDirectoryName(configPath);
                    if (!string.IsNullOrEmpty(configDir) && !Directory.Exists(configDir))
                    {
                        // Creating the folder lets WriteAllLines make the file when neither
                        // location had one.
                        Directory.CreateDirectory(configDir);
                    }

                    List<string> lines;
                    if (!File.Exists(configPath))
                    {
                        // A new file starts with just the header, so the keys land inside that
                        // section.
                        lines = new List<string> { "[ffxi.registry]" };
                    }
                    else
                    {
                        // The existing file is read whole so that lines outside the section can be
                        // copied back around the rewritten keys.
                        lines = File.ReadAllLines(configPath).ToList();
                    }

                    // Build padmode000 value from current settings
                    string padmodeValue = $"{(_gameSettings.GamepadEnabled ? 1 : 0)}," +
                                          $"{(_gameSettings.ForceFeedbackEnabled ? 1 : 0)}," +
                                          $"{(_gameSettings.SliderEnabled ? 1 : 0)}," +
                                          $"{(_gameSettings.HatSwitchEnabled ? 1 : 0)}," +
                                          $"{(_gameSettings.GamepadWhenInactiveEnabled ? 1 : 0)}," +
                                          $"{(_gameSettings.XInputEnabled ? 1 : 0)}";

                    // Collect current setting values
                    var settingsToWrite = new Dictionary<string, string>
                    {
                        { "0001", _gameSettings.GameWidth.ToString() },
                        { "0002", _gameSettings.GameHeight.ToString() },
                        { "0003", _gameSettings.BackgroundWidth.ToString() },
                        { "0004", _gameSettings.BackgroundHeight.ToString() },
                        { "0007", (_gameSettings.SoundEnabled ? 1 : 0).ToString() },
                        { "0011", _gameSettings.EnvironmentAnimations.ToString() },
                        { "0017", (_gameSettings.BumpMapping ? 1 : 0).ToString() },
                        { "0018", _gameSettings.TextureCompression.ToString() },
                        { "0019", _gameSettings.MapCompression.ToString() },
                        { "0021", (_gameSettings.HardwareMouse ? 1 : 0).ToString() },
                        { "0028", _gameSettings.GammaBase.ToString() },
                        { "0029", _gameSettings.MaxSounds.ToString() },
                        { "0030", (_gameSettings.Enable3DLcd ? 1 : 0).ToString() },
                        { "0034", _gameSettings.WindowMode.ToString() },
                        { "0035", (_gameSettings.SoundAlwaysOn ? 1 : 0).ToString() },
                        { "0036", _gameSettings.FontCompression.ToString() },
                        { "0037", _gameSettings.MenuWidth.ToString() },
                        { "0038", _gameSettings.MenuHeight.ToString() },
                        { "0039", _gameSettings.ImeMode.ToString() },
                        { "0040", (_gameSettings.GraphicsStabilization ? 1 : 0).ToString() },
                        { "0042", _gameSettings.InstallPath },
                        { "0044", (_gameSettings.MaintainAspectRatio ? 1 : 0).ToString() },
                        { "0045", "0" },
                        { "padmode000", padmodeValue },
                        { "padsin000", "8,9,13,12,10,0,1,3,2,15,-1,-1,14,-33,-33,32,32,-36,-36,35,35,6,7,5,4,11,-1,-1,-1,-1,-1,-1" }
                    };

                    // Find the [ffxi.registry] section
                    bool inFfxiSection = false;
                    // The pad value lists its six flags in the order ParsePadModeSettings reads
                    // them. Default flags give "1,0,0,0,0,1". This pass copies every line,
                    // rewrites each key of settingsToWrite that the section holds and inserts the
                    // ones it lacks.
                    var resultLines = new List<string>();
                    // Set once any exact header line is met; while it stays false, a full new
                    // section is appended after the last line.
                    bool sectionFound = false;
                    // Holds every key already emitted, from rewritten lines or insertions, which
                    // AddMissingSettings consults before adding a key.
                    var keysWritten = new HashSet<string>();

                    // Keys are inserted at most once in the whole file.
                    void AddMissingSettings()
                    {
                        foreach (var setting in settingsToWrite)
                        {
                            // HashSet.Add returns false for a key already present, so this one
                            // call both tests and records the key.
                            if (keysWritten.Add(setting.Key))
                            {
                                // Inserted lines use the same "key = value" spacing as rewritten
                                // ones.
                                resultLines.Add($"{setting.Key} = {setting.Value}");
                            }
                        }
                    }

                    // Process each line to find and update existing settings
                    foreach (var line in lines)
                    {
                        // The trimmed text is only used for the tests; lines that are copied
                        // through keep their original text.
                        var trimmedLine = line.Trim();

                        // The header match is exact and case-sensitive after trimming. If a second
                        // [ffxi.registry] section appears, its keys are rewritten too.
                        if (trimmedLine == "[ffxi.registry]")
                        {
                            sectionFound = true;
                            inFfxiSection = true;
                            resultLines.Add(line);
                            continue;
                        }

                        if (inFfxiSection)
                        {
                            // Missing keys go directly above the next header, after any blank
                            // lines that end the section.
                            if (trimmedLine.StartsWith("["))
                            {
                                // Emitting the missing keys before the header keeps them inside
                                // the section that is ending.
                                AddMissingSettings();
                                inFfxiSection = false;
                                resultLines.Add(line);
                                continue;
                            }

                            // The line is rewritten in the form "key = value", and its original
                            // indentation is dropped.
                            var parts = trimmedLine.Split(new[] { '=' }, 2);
                            // For a line with no '=', parts holds the whole line, and the length
                            // test below sends it through unchanged; blank lines and comment lines
                            // pass the same way.
                            var key = parts[0].Trim();
                            // Lookup is exact and case-sensitive. The fixed entries 0045 and
                            // padsin000 are overwritten with their constant values on every save,
                            // although LoadFromIniSection never reads them. For example,
                            // "0001=800" with GameWidth 1024 becomes "0001 = 1024".
                            if (parts.Length == 2 && settingsToWrite.TryGetValue(key, out var value))
                            {
                                resultLines.Add($"{key} = {value}");
                                // Recording the key is what keeps AddMissingSettings from adding a
                                // second copy. A key repeated inside the section is still
                                // rewritten at each occurrence.
                                keysWritten.Add(key);
                                continue;
                            }
                        }

                        // Lines outside the section, and unknown keys inside it, reach the output
                        // unchanged.
                        resultLines.Add(line);
                    }

                    // A missing section is appended at the end of the file with every key. When
                    // the section was the last one, its missing keys are appended at the end.
                    if (!sectionFound)
                    {
                        // The header is appended directly after the last existing line, with no
                        // blank line before it.
                        resultLines.Add("[ffxi.registry]");
                        AddMissingSettings();
                    }
                    else if (inFfxiSection)
                    {
                        // Reached when the final section of the file was [ffxi.registry], since no
                        // later header triggered the insertion.
                        AddMissingSettings();
                    }

                    // Write the updated file
                    File.WriteAllLines(configPath, resultLines);
                }
                catch (Exception ex)
                {
                    // As with loading, any failure, including one from the path fallback or the
                    // write, is shown in a message box and not rethrown.
                    MessageBox.Show($"Error saving settings: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        #endregion
    }
}

/*
 * Code-behind for a settings dialog that edits a shared GameSettings object and a dgVoodoo
 * configuration read from the bootloader folder. The constructor snapshots the incoming settings,
 * binds the window to itself and loads the config file if present. It then subscribes to change
 * notifications and asks the manager to load settings. Each property change on either object is
 * written to disk at once, with errors swallowed. Cancel copies the snapshot back field by field
 * and does not touch the dgVoodoo settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.ComponentModel;

namespace VelriRel
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// The same instance the caller passed in, so edits made here are visible to the caller and
        /// are saved through the manager.
        /// </summary>
        private readonly GameSettings _gameSettings;
        private readonly GameSettings.GameSettingsManager _gameSettingsManager;
        /// <summary>
        /// Snapshot taken at construction and read only by CancelButton_Click to undo edits.
        /// </summary>
        private readonly GameSettings _originalSettings;
        private readonly DGVoodooSettings _dgVoodooSettings;
        /// <summary>
        /// Public properties expose the same objects as the private fields so that XAML bindings
        /// can reach them through DataContext.
        /// </summary>
        public DGVoodooSettings DGVoodooSettings { get; }

        public GameSettings GameSettings { get; }

        public SettingsWindow(GameSettings gameSettings, GameSettings.GameSettingsManager gameSettingsManager)
        {
            InitializeComponent();
            _gameSettings = gameSettings;
            GameSettings = gameSettings; // Make it available for binding
            _gameSettingsManager = gameSettingsManager;
            _dgVoodooSettings = new DGVoodooSettings();
            DGVoodooSettings = _dgVoodooSettings;
            
            // Create a copy of the original settings to restore if cancelled
            _originalSettings = new GameSettings
            {
                InstallPath = gameSettings.InstallPath,
                GameWidth = gameSettings.GameWidth,
                GameHeight = gameSettings.GameHeight,
                BackgroundWidth = gameSettings.BackgroundWidth,
                BackgroundHeight = gameSettings.BackgroundHeight,
                MenuWidth = gameSettings.MenuWidth,
                MenuHeight = gameSettings.MenuHeight,
                SoundEnabled = gameSettings.SoundEnabled,
                SoundAlwaysOn = gameSettings.SoundAlwaysOn,
                MaxSounds = gameSettings.MaxSounds,
                HardwareMouse = gameSettings.HardwareMouse,
                ImeMode = gameSettings.ImeMode,
                WindowMode = gameSettings.WindowMode,
                MaintainAspectRatio = gameSettings.MaintainAspectRatio,
                EnvironmentAnimations = gameSettings.EnvironmentAnimations,
                BumpMapping = gameSettings.BumpMapping,
                GraphicsStabilization = gameSettings.GraphicsStabilization,
                TextureCompression = gameSettings.TextureCompression,
                MapCompression = gameSettings.MapCompression,
                FontCompression = gameSettings.FontCompression,
                GammaBase = gameSettings.GammaBase,
                Enable3DLcd = gameSettings.Enable3DLcd
            };
            
            // With the window as DataContext, bindings reach the data through the GameSettings and
            // DGVoodooSettings properties.
            DataContext = this;
            
            string dgVoodooPath = Path.Combine(_gameSettings.InstallPath, "bootloader", "dgvoodoo.conf");
            // The file is loaded before the PropertyChanged subscription, so changes raised while
            // reading it cannot trigger a save back.
            if (File.Exists(dgVoodooPath))
            {
                _dgVoodooSettings.LoadFromFile(dgVoodooPath);
            }
            
            // Subscribe to property changes
            _gameSettings.PropertyChanged += GameSettings_PropertyChanged;
            _dgVoodooSettings.PropertyChanged += DGVoodooSettings_PropertyChanged;
            
            // Runs after subscribing, so if LoadGameSettings changes properties on the shared
            // object, each change also runs GameSettings_PropertyChanged and saves.
            LoadSettingsFromIni();
        }

        private void DGVoodooSettings_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                string dgVoodooPath = Path.Combine(_gameSettings.InstallPath, "bootloader", "dgvoodoo.conf");
                // The file is rewritten only if it already exists; a missing config is never
                // created from here.
                if (File.Exists(dgVoodooPath))
                {
                    _dgVoodooSettings.SaveToFile(dgVoodooPath);
                }
            }
            catch (Exception)
            {
                // Suppress error dialog
            }
        }

        private void GameSettings_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                // The whole settings set is saved for every single property change, so editing
                // several fields means one save per change.
                _gameSettingsManager.SaveGameSettings();
            }
            catch (Exception)
            {
                // Suppress error dialog
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Only the GameSettings handler is detached; without this, the shared object would
            // keep a reference to the closed window and keep saving through it.
            _gameSettings.PropertyChanged -= GameSettings_PropertyChanged;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new CommonOpenFileDialog
            {
                IsFolderPicker = true,
                InitialDirectory = _gameSettings.InstallPath,
                Title = "Select FFXI Installation Directory"
            };

            // A cancelled folder picker leaves InstallPath unchanged.
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                _gameSettings.InstallPath = dialog.FileName;
            }
        }

        /// <summary>
        /// Same save logic as DGVoodooSettings_PropertyChanged, for event sources that pass plain
        /// EventArgs.
        /// </summary>
        private void DGVoodoo_SettingChanged(object sender, EventArgs e)
        {
            try
            {
                string dgVoodooPath = Path.Combine(_gameSettings.InstallPath, "bootloader", "dgvoodoo.conf");
                if (File.Exists(dgVoodooPath))
                {
                    _dgVoodooSettings.SaveToFile(dgVoodooPath);
                }
            }
            catch (Exception)
            {
                // Suppress error dialog
            }
        }

        private void LoadSettingsFromIni()
        {
            try
            {
                // First check if installation path is properly set
                string? installPath = _gameSettings.InstallPath;
                // A null path would make Path.Combine throw and an empty one would yield a
                // relative path, so loading stops here with a message.
                if (string.IsNullOrEmpty(installPath))
                {
                    MessageBox.Show("Installation path is not set. Please configure it properly.", 
                        "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Next verify the config file exists
                string configPath = Path.Combine(installPath, "config", "boot", "continuum.ini");
                // configPath is used only for this check and the message; it is not passed to
                // LoadGameSettings.
                if (!File.Exists(configPath))
                {
                    MessageBox.Show($"Config file not found at: {configPath}", 
                        "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                _gameSettingsManager.LoadGameSettings();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error loading settings: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Values have usually been saved already by GameSettings_PropertyChanged, but
                // unlike there, a failure here is reported to the user.
                _gameSettingsManager.SaveGameSettings();
                MessageBox.Show("Settings saved successfully.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving settings: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Restore original settings before closing
            _gameSettings.InstallPath = _originalSettings.InstallPath;
            // Each assignment goes through the property setter, so the restore takes the same
            // change-and-save path as a user edit; dgVoodoo edits stay as they are.
            _gameSettings.GameWidth = _originalSettings.GameWidth;
            _gameSettings.GameHeight = _originalSettings.GameHeight;
            _gameSettings.BackgroundWidth = _originalSettings.BackgroundWidth;
            _gameSettings.BackgroundHeight = _originalSettings.BackgroundHeight;
            _gameSettings.MenuWidth = _originalSettings.MenuWidth;
            _gameSettings.MenuHeight = _originalSettings.MenuHeight;
            _gameSettings.SoundEnabled = _originalSettings.SoundEnabled;
            _gameSettings.SoundAlwaysOn = _originalSettings.SoundAlwaysOn;
            _gameSettings.MaxSounds = _originalSettings.MaxSounds;
            _gameSettings.HardwareMouse = _originalSettings.HardwareMouse;
            _gameSettings.ImeMode = _originalSettings.ImeMode;
            _gameSettings.WindowMode = _originalSettings.WindowMode;
            _gameSettings.MaintainAspectRatio = _originalSettings.MaintainAspectRatio;
            _gameSettings.EnvironmentAnimations = _originalSettings.EnvironmentAnimations;
            _gameSettings.BumpMapping = _originalSettings.BumpMapping;
            _gameSettings.GraphicsStabilization = _originalSettings.GraphicsStabilization;
            _gameSettings.TextureCompression = _originalSettings.TextureCompression;
            _gameSettings.MapCompression = _originalSettings.MapCompression;
            _gameSettings.FontCompression = _originalSettings.FontCompression;
            _gameSettings.GammaBase = _originalSettings.GammaBase;
            _gameSettings.Enable3DLcd = _originalSettings.Enable3DLcd;

            // Setting DialogResult is valid only for a window opened with ShowDialog; on a window
            // opened with Show, WPF throws InvalidOperationException.
            DialogResult = false;
            Close();
        }
    }
}

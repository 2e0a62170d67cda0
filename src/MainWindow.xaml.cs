/*
 * Main launcher window that connects its buttons to one shared GameSettings object and the
 * managers built around it. The constructor creates that object and hands it to the settings,
 * install and launch managers, so they all see the same install path and option values. It then
 * restores remembered credentials and, when the game is installed, loads its settings. On load it
 * checks for launcher updates and then for game file updates. Play saves or clears the credentials
 * before launching, and Install disables its button until PerformInstallation ends, cleaning up
 * after a cancel or a failure.
 */
using System;
using System.Threading;
using System.Windows;

namespace VelriRel
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The one GameSettings instance that GameSettingsManager, InstallationManager,
        /// GameLauncher and each SettingsWindow all receive, so a change made through one is seen
        /// by the rest.
        /// </summary>
        private readonly GameSettings _gameSettings;
        private readonly GameSettings.GameSettingsManager _gameSettingsManager;
        private readonly SettingsManager _settingsManager;
        private readonly InstallationManager _installationManager;
        private readonly GameLauncher _gameLauncher;

        public MainWindow()
        {
            InitializeComponent();
            _gameSettings = new GameSettings();
            _gameSettingsManager = new GameSettings.GameSettingsManager(_gameSettings);
            _settingsManager = new SettingsManager();
            // Reads the install from the registry, setting IsInstalled and the install path.
            _installationManager = new InstallationManager(_gameSettings,
                new Progress<double>(value => InstallProgressBar.Value = value),
                status => StatusText.Text = status);
            _gameLauncher = new GameLauncher(_gameSettings);

            // Credentials are filled in only when the user chose to remember them; otherwise the
            // boxes start empty.
            if (_settingsManager.Settings.RememberCredentials)
            {
                UsernameTextBox.Text = _settingsManager.Settings.SavedUsername;
                PasswordInput.Password = _settingsManager.Settings.SavedPassword;
                RememberMeCheckBox.IsChecked = true;
            }

            // Loaded before any settings window opens, so its Cancel snapshot holds the file's
            // values.
            if (_installationManager.IsInstalled)
            {
                _gameSettingsManager.LoadGameSettings();
            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The launcher update check runs first, and it runs even when the game is not
            // installed.
            await new LauncherUpdateChecker().CheckForLauncherUpdatesAsync();

            // With no install there are no game files to update, so the game check is skipped.
            if (!_installationManager.IsInstalled)
            {
                return;
            }

            try
            {
                // Progress<T> made on the UI thread posts its callbacks back to that thread, which
                // is why the lambda can set the progress bar and status text directly.
                var updateManager = new UpdateManager(InstallationManager.UPDATE_SERVER_URL, _gameSettings.InstallPath,
                    new Progress<(int, string)>(update =>
                    {
                        InstallProgressBar.Value = update.Item1;
                        StatusText.Text = update.Item2;
                    }));
                // CheckForUpdatesAsync runs only when UpdatesNeededAsync returns true.
                if (await updateManager.UpdatesNeededAsync())
                {
                    await updateManager.CheckForUpdatesAsync();
                }
            }
            catch (Exception ex)
            {
                // This is an async void handler, so an exception not caught here would escape to
                // the dispatcher instead of being shown as an error.
                Utilities.ShowError($"Failed to update game files: {ex.Message}");
            }
        }

        private async void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            if (!_installationManager.IsInstalled)
            {
                Utilities.ShowWarning(Constants.INSTALL_FIRST_MESSAGE);
                return;
            }

            // IsChecked is a bool?, so a null (indeterminate) state counts as not remembering.
            bool remember = RememberMeCheckBox.IsChecked == true;
            _settingsManager.Settings.RememberCredentials = remember;
            // When not remembering, the saved fields are blanked so that credentials saved earlier
            // do not stay in the settings file.
            _settingsManager.Settings.SavedUsername = remember ? UsernameTextBox.Text : string.Empty;
            _settingsManager.Settings.SavedPassword = remember ? PasswordInput.Password : string.Empty;
            // Saved before the launch is attempted, so the choice persists even if launching
            // throws.
            _settingsManager.SaveSettings();

            try
            {
                await _gameLauncher.LaunchGame(UsernameTextBox.Text, PasswordInput.Password);
            }
            catch (Exception)
            {
                // GameLauncher has shown its own error; the launcher stays open.
            }
        }

        private async void InstallButton_Click(object sender, RoutedEventArgs e)
        {
            // The path is resolved once and reused, so cleanup targets the same folder the
            // installation was given.
            string installPath = _installationManager.GetInstallPath();
            // Disabling the button blocks a second install from starting while this one runs;
            // finally re-enables it on every outcome.
            InstallButton.IsEnabled = false;
            try
            {
                await _installationManager.PerformInstallation(installPath, CancellationToken.None);
                Utilities.ShowInfo(Constants.INSTALLATION_SUCCESS_MESSAGE);
            }
            catch (OperationCanceledException)
            {
                Utilities.ShowWarning(Constants.INSTALLATION_CANCELLED_MESSAGE);
                _installationManager.CleanupIncompleteInstallation(installPath);
            }
            catch (Exception ex)
            {
                Utilities.ShowError($"Installation failed: {ex.Message}");
                _installationManager.CleanupIncompleteInstallation(installPath);
            }
            finally
            {
                InstallButton.IsEnabled = true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _installationManager.CancelInstallation();
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Shown as a dialog: its Cancel sets DialogResult, which only a dialog may.
            new SettingsWindow(_gameSettings, _gameSettingsManager) { Owner = this }.ShowDialog();
        }

        private void UninstallButton_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("Uninstall the game and all its files?", "Uninstall",
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Only an explicit Yes uninstalls; No or closing the box does nothing.
            if (result == MessageBoxResult.Yes)
            {
                // Reports and shuts the launcher down itself.
                new UninstallManager(_gameSettings).UninstallGame();
            }
        }
    }
}

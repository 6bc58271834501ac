/*
 * Edits the Nextcloud URL, user name and password: values load from SettingsService when the
 * window is shown and are written back on Save, which closes with DialogResult true, while Cancel
 * closes with false.
 */
using MarkupCustom.Models;
using MarkupCustom.Services;
using System.Windows;

namespace MarkupCustom;
public partial class SettingsWindow : Window
{
    private readonly SettingsService _settingsService;

    public SettingsWindow()
    {
        InitializeComponent();
        // This name picks the folder under the user's application data where settings.json is read
        // and written.
        _settingsService = new SettingsService("NoSuitNeededEditor");
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Called on Loaded rather than in the constructor; a corrupt file or a failed decrypt
        // loads as empty settings.
        var settings = _settingsService.LoadSettings();
        UrlTextBox.Text = settings.NextcloudUrl;
        UsernameTextBox.Text = settings.Username;
        PasswordBox.Password = settings.Password;
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        // The file is read again so the file-association flag, which this window does not show,
        // keeps its stored value.
        var settings = new Settings
        {
            NextcloudUrl = UrlTextBox.Text,
            Username = UsernameTextBox.Text,
            Password = PasswordBox.Password,
            HasPromptedForFileAssociation = _settingsService.LoadSettings().HasPromptedForFileAssociation
        };

        _settingsService.SaveSettings(settings);
        MessageBox.Show("Settings saved successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
        DialogResult = true;
        Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}

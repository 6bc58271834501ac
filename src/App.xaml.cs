/*
 * At startup, asks once whether to make the editor the Markdown handler and records in saved
 * settings that it asked. It then shows the main editor window, opening the first command-line
 * argument if it names an existing file.
 */
using System.Windows;
using MarkupCustom.Services;

namespace MarkupCustom
{
    public partial class App : Application
    {
        private string? _fileToOpen;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Runs before the window is created, so the modal prompt holds up startup until the
            // user answers it.
            CheckFileAssociation();

            // Check if a file was passed as argument
            if (e.Args.Length > 0 && System.IO.File.Exists(e.Args[0]))
            {
                // Only the first argument is used and any further arguments are ignored.
                _fileToOpen = e.Args[0];
            }

            var mainWindow = new TextEditorWindow();
            
            if (!string.IsNullOrEmpty(_fileToOpen))
            {
                mainWindow.OpenFile(_fileToOpen);
            }

            MainWindow = mainWindow;
            mainWindow.Show();
        }

        private void CheckFileAssociation()
        {
            var settingsService = new MarkupCustom.Services.SettingsService("NoSuitNeededEditor");
            var settings = settingsService.LoadSettings();

            if (!settings.HasPromptedForFileAssociation && !FileAssociationService.IsAssociatedWithMarkdown())
            {
                var result = MessageBox.Show(
                    "Would you like to set No Suit Needed Editor as the default application for Markdown (.md) files?",
                    "File Association",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    FileAssociationService.AssociateWithMarkdown();
                }

                // This is set whichever button was pressed, so answering No also stops any later
                // prompt.
                settings.HasPromptedForFileAssociation = true;
                settingsService.SaveSettings(settings);
            }
        }
    }
}

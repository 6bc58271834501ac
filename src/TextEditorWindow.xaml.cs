/*
 * Opens, edits and saves Markdown documents either on local disk or on a Nextcloud server, and
 * keeps the current document in two fields. CurrentFilePath says where the text came from, and a
 * non-null currentCloudPath marks it as remote, which makes Save upload a temporary copy instead
 * of writing to disk. Every Nextcloud client is built from the static userSettings, which
 * Settings_Click replaces after the settings window is confirmed. With no Nextcloud URL set, Open
 * and Save As fall back to the standard file pickers. Menu commands run inside RunCommandAsync, so
 * an exception becomes a message box.
 */
using MarkupCustom.Models;
using MarkupCustom.Services;
using Microsoft.Win32;
using System.IO;
using System.Windows;

namespace MarkupCustom;
public partial class TextEditorWindow : Window
{
    /// <summary>
    /// The Nextcloud settings that every NextcloudService is built from.
    /// </summary>
    public static Settings userSettings = new SettingsService("NoSuitNeededEditor").LoadSettings();

    /// <summary>
    /// The local path, or for a file from Nextcloud its remote path; empty for a new file.
    /// </summary>
    public string CurrentFilePath { get; set; } = "";

    /// <summary>
    /// The remote folder of a file on Nextcloud ("" for its root); null for a local or new file.
    /// </summary>
    public string? currentCloudPath;

    /// <summary>
    /// Pairs of description and pattern; the first pair, *.md, is the one selected by default.
    /// </summary>
    private const string MarkdownFilter = "Markdown files (*.md)|*.md|All files (*.*)|*.*";

    public TextEditorWindow()
    {
        InitializeComponent();
    }

    public async void OpenFile(string path)
    {
        // The file is read in full at once, and a null cloud folder means a later Save writes back
        // to this local path.
        await ShowDocumentAsync(path, File.ReadAllText(path), null);
    }

    /// <summary>
    /// Highlights by the file's extension, then shows the text and makes the file current.
    /// </summary>
    private async Task ShowDocumentAsync(string path, string content, string? cloudPath)
    {
        // The language is set before the text, since the Text setter formats with whatever
        // CodeLanguage the box has at that moment.
        await SyntaxHighlightService.SetLanguage(EditorTextBox, Path.GetExtension(path));
        EditorTextBox.Text = content;
        CurrentFilePath = path;
        currentCloudPath = cloudPath;
    }

    private static NextcloudService CreateNextcloudService()
    {
        // A new client on each call picks up settings that Settings_Click may have replaced.
        return new(userSettings.NextcloudUrl, userSettings.Username, userSettings.Password);
    }

    /// <summary>
    /// Writes the editor's text to a file in a new temporary folder, named after the current file
    /// so that an upload keeps that name.
    /// </summary>
    private string WriteTemporaryFile()
    {
        // For example, "/notes/a.md" gives "a.md"; with no current file the name is "Untitled.md".
        string name = string.IsNullOrEmpty(CurrentFilePath) ? "Untitled.md" : Path.GetFileName(CurrentFilePath);
        // Each call makes a new temporary folder, so earlier copies with the same name are not
        // overwritten.
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
        File.WriteAllText(path, EditorTextBox.Text);
        return path;
    }

    /// <summary>
    /// A failing command shows its message and leaves the editor running.
    /// </summary>
    private static async Task RunCommandAsync(Func<Task> command)
    {
        try
        {
            // Awaiting inside the try also catches failures that happen after the first await.
            await command();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async void Open_Click(object sender, RoutedEventArgs e) => await RunCommandAsync(async () =>
    {
        // FileOperationDialog needs a service, so before Nextcloud is set up only local files open.
        if (string.IsNullOrEmpty(userSettings.NextcloudUrl))
        {
            var picker = new OpenFileDialog { Filter = MarkdownFilter, Title = "Open Markdown File" };
            if (picker.ShowDialog(this) == true)
                await ShowDocumentAsync(picker.FileName, await File.ReadAllTextAsync(picker.FileName), null);
            return;
        }

        var service = CreateNextcloudService();
        var dialog = new FileOperationDialog(service, DialogAction.Open) { Owner = this };
        if (dialog.ShowDialog() != true)
            return;

        // A local path means the user picked a file on disk, and the dialog has already read its
        // content.
        if (dialog.LocalFilePath != null)
        {
            await ShowDocumentAsync(dialog.LocalFilePath, dialog.FileContentResult!, null);
        }
        else
        {
            string path = dialog.ResultPath!;
            // The file is downloaded here only if the dialog did not return its content.
            string content = dialog.FileContentResult ?? await service.DownloadFileAsStringAsync(path);
            await ShowDocumentAsync(path, content, Path.GetDirectoryName(path)!);
        }
    });

    private async void Save_Click(object sender, RoutedEventArgs e) => await RunCommandAsync(SaveAsync);

    private async Task SaveAsync()
    {
        // No path leads to Save As; a cloud folder leads to a remote overwrite; otherwise the file
        // is written to disk.
        if (string.IsNullOrEmpty(CurrentFilePath))
        {
            await SaveAsAsync();
        }
        else if (currentCloudPath != null)
        {
            // A false result becomes an exception, so RunCommandAsync shows it like any other
            // failure.
            if (!await CreateNextcloudService().OverwriteRemoteFileAsync(WriteTemporaryFile(), CurrentFilePath))
                throw new IOException("Upload failed.");
        }
        else
        {
            File.WriteAllText(CurrentFilePath, EditorTextBox.Text);
        }
    }

    private async void SaveAs_Click(object sender, RoutedEventArgs e) => await RunCommandAsync(SaveAsAsync);

    private async Task SaveAsAsync()
    {
        if (string.IsNullOrEmpty(userSettings.NextcloudUrl))
        {
            var picker = new SaveFileDialog { Filter = MarkdownFilter, Title = "Save Markdown File", DefaultExt = ".md" };
            if (picker.ShowDialog(this) == true)
                SaveLocalFile(picker.FileName);
            return;
        }

        var service = CreateNextcloudService();
        var dialog = new FileOperationDialog(service, DialogAction.Save) { Owner = this };
        if (dialog.ShowDialog() != true)
            return;

        if (dialog.LocalFilePath != null)
        {
            SaveLocalFile(dialog.LocalFilePath);
        }
        else
        {
            // ResultPath is the folder; the file keeps the current name.
            string folder = dialog.ResultPath!;
            string file = WriteTemporaryFile();
            if (!await service.UploadFileAsync(file, folder))
                throw new IOException("Upload failed.");
            // For example, folder "/notes/" and file "a.md" give "/notes/a.md"; TrimEnd stops a
            // doubled slash.
            CurrentFilePath = $"{folder.TrimEnd('/')}/{Path.GetFileName(file)}";
            currentCloudPath = folder;
        }
    }

    private void SaveLocalFile(string path)
    {
        File.WriteAllText(path, EditorTextBox.Text);
        CurrentFilePath = path;
        // Clearing the cloud folder makes the next Save write locally.
        currentCloudPath = null;
    }

    private void OpenFromNextcloud_Click(object sender, RoutedEventArgs e)
    {
        // On success this dialog fills the editor itself, so nothing is read back here.
        new NextcloudFolderDialog(DialogAction.Open, DialogSource.Cloud) { Owner = this }.ShowDialog();
    }

    private void UploadToNextcloud_Click(object sender, RoutedEventArgs e)
    {
        // This uploads the file on disk at CurrentFilePath, not the editor's unsaved text.
        new NextcloudFolderDialog(DialogAction.Save, DialogSource.Local, CurrentFilePath) { Owner = this }.ShowDialog();
    }

    private async void SaveToNextcloud_Click(object sender, RoutedEventArgs e) => await RunCommandAsync(() =>
    {
        // A temporary copy is uploaded, so unsaved edits are included.
        new NextcloudFolderDialog(DialogAction.Save, DialogSource.Cloud, WriteTemporaryFile()) { Owner = this }.ShowDialog();
        return Task.CompletedTask;
    });

    private void Emoji_Click(object sender, RoutedEventArgs e)
    {
        var picker = new EmojiPickerWindow { Owner = this };
        if (picker.ShowDialog() == true)
        {
            // Replaces the selection, or inserts at the caret when nothing is selected, then moves
            // the caret past the emoji.
            EditorTextBox.Selection.Text = picker.SelectedEmoji;
            EditorTextBox.CaretPosition = EditorTextBox.Selection.End;
            EditorTextBox.Focus();
        }
    }

    private async void Settings_Click(object sender, RoutedEventArgs e) => await RunCommandAsync(() =>
    {
        if (new SettingsWindow { Owner = this }.ShowDialog() == true)
            userSettings = new SettingsService("NoSuitNeededEditor").LoadSettings();
        return Task.CompletedTask;
    });

    private void RemoveAssociation_Click(object sender, RoutedEventArgs e)
    {
        FileAssociationService.RemoveAssociation();
    }
}

using MarkupCustom.Models;
using MarkupCustom.Services;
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
    /// The remote folder of a file opened from Nextcloud; empty for a local file.
    /// </summary>
    public string currentCloudPath = "";

    public TextEditorWindow()
    {
        InitializeComponent();
    }

    public async void OpenFile(string path)
    {
        await ShowDocumentAsync(path, File.ReadAllText(path), "");
    }

    /// <summary>
    /// Highlights by the file's extension, then shows the text and makes the file current.
    /// </summary>
    private async Task ShowDocumentAsync(string path, string content, string cloudPath)
    {
        await SyntaxHighlightService.SetLanguage(EditorTextBox, Path.GetExtension(path));
        EditorTextBox.Text = content;
        CurrentFilePath = path;
        currentCloudPath = cloudPath;
    }
}

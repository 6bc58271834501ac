/*
 * A WPF dialog browses folders on a Nextcloud server, building a new NextcloudService from the
 * static TextEditorWindow.userSettings for each call. Double-click, Enter or a typed path reloads
 * the list and updates CurrentPathTextBox, which is also the target folder for saves. In Open
 * mode, a chosen file is downloaded into the main TextEditorWindow's editor, with its language set
 * by extension. In Save mode, the local file given to the constructor is uploaded into the shown
 * folder, and for a Cloud source the editor is then pointed at the new remote path. Failures show
 * a message box and leave the dialog open.
 */
using MarkupCustom.Services;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace MarkupCustom;
public partial class NextcloudFolderDialog : Window, INotifyPropertyChanged
{
    private NextcloudItem? _selectedItem;
    private string _pathInput = "";

    public NextcloudItem? SelectedItem
    {
        get => _selectedItem;
        set
        {
            _selectedItem = value;
            OnPropertyChanged(nameof(SelectedItem));
        }
    }

    public string PathInput
    {
        get => _pathInput;
        set
        {
            _pathInput = value;
            OnPropertyChanged(nameof(PathInput));
        }
    }

    private readonly DialogAction _action;
    private readonly DialogSource _source;

    /// <summary>
    /// Local file path that Save mode uploads; it stays empty when the two-argument constructor is
    /// used.
    /// </summary>
    private string _saveFile = "";

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// InitializeComponent must run first because LoadItemsAsync writes to ItemsList and
    /// CurrentPathTextBox. The load is not awaited, so the root list fills after the window
    /// appears, and its errors are caught inside LoadItemsAsync.
    /// </summary>
    public NextcloudFolderDialog(DialogAction action, DialogSource source)
    {
        _action = action;
        _source = source;

        InitializeComponent();
        _ = LoadItemsAsync("");
    }

    /// <summary>
    /// Save-mode constructor; saveFile is the local path that ButtonAction_Click uploads.
    /// </summary>
    public NextcloudFolderDialog(DialogAction action, DialogSource source, string saveFile)
    {
        _action = action;
        _source = source;
        _saveFile = saveFile;

        InitializeComponent();
        _ = LoadItemsAsync("");
    }

    /// <summary>
    /// Replaces the list with the folder's children and shows the path only after the listing
    /// succeeds, so a failure keeps the previous list and shows a message. Credentials are read on
    /// each call, so settings saved in the meantime apply to the next load.
    /// </summary>
    private async Task LoadItemsAsync(string path)
    {
        try
        {
            NextcloudService nextcloudService = new(TextEditorWindow.userSettings.NextcloudUrl, TextEditorWindow.userSettings.Username, TextEditorWindow.userSettings.Password);
            var items = await nextcloudService.ListFolderContentsAsync(path);
            ItemsList.ItemsSource = items;
            // An empty path shows as "/", so "" becomes "/" and "Docs" stays "Docs".
            CurrentPathTextBox.Text = string.IsNullOrEmpty(path) || path == "/" ? "/" : path;
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Error: {ex.Message}");
        }
    }

    /// <summary>
    /// Save shows the same icon for both sources; Open picks its icon by source.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        IEmojiLabel emojiLabel = ActionIcon;
        emojiLabel.Content = _action == DialogAction.Save
            ? "💾"
            : _source == DialogSource.Local
                ? "📂"
                : "☁️"; // 'Open' from Nextcloud
    }

    private void ItemsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (ItemsList.SelectedItem is NextcloudItem item && item.IsDirectory)
        {
            _ = LoadItemsAsync(item.FullPath);
        }
    }

    /// <summary>
    /// Enter on a file is still marked handled, but only a folder changes the listing.
    /// </summary>
    private void ItemsList_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter && ItemsList.SelectedItem is NextcloudItem item)
        {
            if (item.IsDirectory)
            {
                // Enter folder
                _ = LoadItemsAsync(item.FullPath);
            }

            e.Handled = true; // to prevent default behavior
        }
    }

    /// <summary>
    /// Open needs a selected file, not a folder; Save uploads into whatever folder the path box
    /// shows.
    /// </summary>
    private async void ButtonAction_Click(object sender, RoutedEventArgs e)
    {
        if (_action == DialogAction.Open)
        {
            // Check if selection is a file, else display message
            if (ItemsList.SelectedItem is NextcloudItem item && !item.IsDirectory)
            {
                // When a download fails, it returns null after showing an error, and the editor
                // and dialog stay as they were.
                string? content = await DownloadFileContentAsync(item.FullPath);
                if (content == null) return;
                var window = Application.Current.MainWindow as TextEditorWindow;
                window?.EditorTextBox.Focus();

                // The extension is lowercased only for the lookup, and SetLanguage is given it in
                // its original case.
                bool isSupported = SyntaxHighlightService.FileExtensions.Contains(Path.GetExtension(item.Name).ToLower());

                // Based on extension
                if (isSupported)
                {
                    // The language is set before the text is assigned, so the content arrives
                    // under the new highlighting.
                    await SyntaxHighlightService.SetLanguage(window!.EditorTextBox, Path.GetExtension(item.Name));
                }

                window!.EditorTextBox.Text = content;
                window!.CurrentFilePath = item.FullPath;
                // The folder part of the remote path is kept, e.g. "Docs/a.md" gives "Docs", and a
                // file at the root gives "".
                window.currentCloudPath = Path.GetDirectoryName(item.FullPath)!;
                this.Close();
            }
            else
            {
                MessageBox.Show("Please select a file to open.");
            }
        }
        else
        {
            // A Local source only uploads and closes on success, leaving the editor's path
            // untouched.
            if (_source == DialogSource.Local)
            {
                try
                {
                    NextcloudService nextcloudService = new(TextEditorWindow.userSettings.NextcloudUrl, TextEditorWindow.userSettings.Username, TextEditorWindow.userSettings.Password);
                    // The box holds the last loaded folder or a path the user typed and confirmed
                    // with Enter.
                    string uploadPath = CurrentPathTextBox.Text;
                    bool result = await nextcloudService.UploadFileAsync(_saveFile, uploadPath);
                    if (result)
                        Close();
                    else
                        MessageBox.Show("Upload failed. Check logs.");
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error uploading file: {ex.Message}");
                }
            }
            else
            {
                try
                {
                    NextcloudService nextcloudService = new(TextEditorWindow.userSettings.NextcloudUrl, TextEditorWindow.userSettings.Username, TextEditorWindow.userSettings.Password);
                    string remotePath = CurrentPathTextBox.Text;
                    bool result = await nextcloudService.UploadFileAsync(_saveFile, remotePath);
                    var window = Application.Current.MainWindow as TextEditorWindow;
                    // Focus moves to the editor whether or not the upload succeeded.
                    window?.EditorTextBox.Focus();

                    if (result)
                    {
                        bool isSupported = SyntaxHighlightService.FileExtensions.Contains(Path.GetExtension(_saveFile).ToLower());

                        if (isSupported)
                        {
                            await SyntaxHighlightService.SetLanguage(window!.EditorTextBox, Path.GetExtension(_saveFile));
                        }

                        // The path joins the folder and the local file name, e.g. "Docs" and a
                        // local "notes.md" give "Docs/notes.md".
                        window!.CurrentFilePath = $"{remotePath}/{Path.GetFileName(_saveFile)}";
                        window.currentCloudPath = remotePath;
                        Close();
                    }
                    else
                    {
                        MessageBox.Show("Upload failed. Check logs.");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error uploading file: {ex.Message}");
                }
            }

        }

    }

    /// <summary>
    /// Errors are shown and turned into null, so callers can tell a failure from an empty file.
    /// </summary>
    public async Task<string?> DownloadFileContentAsync(string remoteFilePath)
    {
        try
        {
            NextcloudService nextcloudService = new(TextEditorWindow.userSettings.NextcloudUrl, TextEditorWindow.userSettings.Username, TextEditorWindow.userSettings.Password);
            return await nextcloudService.DownloadFileAsStringAsync(remoteFilePath);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Error downloading file: {ex.Message}");
            return null;
        }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// The typed path goes into the box before loading, and the input clears after the load ends
    /// whether or not it worked, since LoadItemsAsync catches its own errors.
    /// </summary>
    private async void PathInput_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            CurrentPathTextBox.Text = PathInput;
            await LoadItemsAsync(PathInput);
            PathInput = "";
        }
    }
    
}

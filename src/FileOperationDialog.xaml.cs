/*
 * A WPF dialog lets the user pick a file to open, or a place to save, either on local disk through
 * the standard Windows file dialogs or in a cloud folder tree listed through NextcloudService. The
 * constructor configures the window for Open or Save, then inserts a Local/Cloud toggle row and a
 * local-instructions text block into the window's grid. Cloud browsing runs through
 * LoadFolderContentsAsync, which double-click, Up, Refresh and source switching all call.
 * Accepting sets LocalFilePath, ResultPath or FileContentResult together with DialogResult. In
 * cloud Open mode, hovering a markdown file shows a tooltip with a delayed, cached preview that a
 * shared DispatcherTimer scrolls up and down; closing the window cancels pending work and clears
 * the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using MarkupCustom.Services;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;

namespace MarkupCustom
{
    public partial class FileOperationDialog : Window, IDisposable
    {
        /// <summary>
        /// Used to list folders, create folders and download preview text; the constructor rejects
        /// null.
        /// </summary>
        private readonly NextcloudService _nextcloudService;
        /// <summary>
        /// Fixed for the dialog's lifetime; it decides the button labels, whether New Folder is
        /// offered and whether previews appear.
        /// </summary>
        private readonly DialogAction _action;
        /// <summary>
        /// Changed only by the Local/Cloud toggle buttons, through SourceButton_Click.
        /// </summary>
        private DialogSource _currentSource;

        // Properties to hold results
        public string? LocalFilePath { get; private set; }
        /// <summary>
        /// In cloud Open mode this is the chosen file's FullPath; in cloud Save mode it is the
        /// folder currently listed.
        /// </summary>
        public string? ResultPath { get; private set; }
        /// <summary>
        /// In local Open mode this holds the whole file text. In cloud Open mode it holds text only
        /// if the file was previewed since the last refresh; otherwise it stays null and the
        /// content must be fetched elsewhere.
        /// </summary>
        public string? FileContentResult { get; private set; }

        /// <summary>
        /// Updated only after a listing succeeds, so a failed load keeps the previous folder; "/"
        /// is the root.
        /// </summary>
        private string _currentPath = "/";
        // Cancellation and cleanup tokens
        private CancellationTokenSource? _contentLoadCts;
        /// <summary>
        /// The timer and the current scroll viewer are shared by all preview tooltips, so at most
        /// one tooltip auto-scrolls at a time.
        /// </summary>
        private DispatcherTimer? _scrollTimer;
        private ScrollViewer? _currentScrollViewer;

        // Memory management constants
        private const int MAX_PREVIEW_SIZE = 50 * 1024;
        /// <summary>
        /// Keyed by FullPath and holding the full downloaded text, not the truncated preview;
        /// Refresh and Dispose clear it.
        /// </summary>
        private readonly Dictionary<string, string> _contentCache = new();
        /// <summary>
        /// Milliseconds per tick; with _scrollSpeed of 2 pixels this gives 20 ticks × 2 = 40 pixels
        /// per second.
        /// </summary>
        private const int SCROLL_TIMER_INTERVAL = 50;
        /// <summary>
        /// +1 scrolls down and -1 scrolls up; ScrollTimer_Tick flips it at either end.
        /// </summary>
        private double _scrollDirection = 1.0;
        private double _scrollSpeed = 2.0;

        /// <summary>
        /// Built lazily by CreateLocalInstructions the first time UpdateSourceMode runs.
        /// </summary>
        private TextBlock? LocalInstructions;

        public FileOperationDialog(NextcloudService service, DialogAction action, DialogSource initialSource = DialogSource.Cloud)
        {
            // This must run first, because everything after it touches named elements from the
            // XAML.
            InitializeComponent();
            _nextcloudService = service ?? throw new ArgumentNullException(nameof(service));
            _action = action;
            _currentSource = initialSource;

            // Runs before the window is shown; the first cloud listing waits until Window_Loaded.
            SetupUIForMode();
            InitializeScrollTimer();
        }

        /// <summary>
        /// The button state chosen here is applied again by UpdateSourceMode for the current
        /// source, which has the final say on New Folder visibility.
        /// </summary>
        private void SetupUIForMode()
        {
            switch (_action)
            {
                case DialogAction.Open:
                    Title = "Open File";
                    SelectButton.Content = "Open";
                    NewFolderButton.Visibility = Visibility.Collapsed;
                    break;
                case DialogAction.Save:
                    Title = "Save File";
                    SelectButton.Content = "Save Here";
                    NewFolderButton.Visibility = Visibility.Visible;
                    break;
            }

            // Add source selection buttons
            AddSourceToggleButtons();
            // This also creates the local instructions on first use, so the source-specific layout
            // is in place before the window loads.
            UpdateSourceMode();
        }

        private void InitializeScrollTimer()
        {
            // The timer is created stopped; only StartAutoScroll starts it.
            _scrollTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(SCROLL_TIMER_INTERVAL)
            };
            _scrollTimer.Tick += ScrollTimer_Tick;
        }

        /// <summary>
        /// The root is listed only when the dialog opens in Cloud mode; if it opens in Local mode,
        /// the first listing happens when the user switches to Cloud.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_currentSource == DialogSource.Cloud)
            {
                await LoadFolderContentsAsync("/");
            }
        }

        /// <summary>
        /// This works only when the window's Content is a Grid; otherwise no toggle row is added
        /// and the source cannot be changed from the dialog.
        /// </summary>
        private void AddSourceToggleButtons()
        {
            var mainGrid = this.Content as Grid;
            if (mainGrid == null) return;

            // Create source toggle buttons
            var toggleStackPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 10)
            };

            // Tag carries the DialogSource value that SourceButton_Click reads to know which mode
            // was requested.
            var localButton = new Button
            {
                Content = "📁 Local",
                Style = (Style)FindResource("TextButtonStyle"),
                Margin = new Thickness(0, 0, 5, 0),
                Tag = DialogSource.Local
            };
            localButton.Click += SourceButton_Click;

            var cloudButton = new Button
            {
                Content = "☁️ Cloud",
                Style = (Style)FindResource("TextButtonStyle"),
                Margin = new Thickness(5, 0, 0, 0),
                Tag = DialogSource.Cloud
            };
            cloudButton.Click += SourceButton_Click;

            toggleStackPanel.Children.Add(localButton);
            toggleStackPanel.Children.Add(cloudButton);

            // Insert at the top of the grid
            mainGrid.RowDefinitions.Insert(0, new RowDefinition { Height = GridLength.Auto });
            // Inserting an Auto row at index 0 would otherwise put existing children one row too
            // high, so each one is moved down a row. The toggle panel is added only after this
            // loop, so it keeps row 0.
            foreach (UIElement child in mainGrid.Children)
            {
                if (child != toggleStackPanel)
                {
                    var currentRow = Grid.GetRow(child);
                    Grid.SetRow(child, currentRow + 1);
                }
            }
            Grid.SetRow(toggleStackPanel, 0);
            mainGrid.Children.Add(toggleStackPanel);
        }

        /// <summary>
        /// Loading shows "Loading..." and disables the buttons, fetches the listing, and then sorts
        /// folders first and names alphabetically. On failure it shows the error and clears the
        /// list, and _currentPath keeps the folder that was shown before.
        /// </summary>
        private async Task LoadFolderContentsAsync(string path)
        {
            try
            {
                SetLoadingState(true);
                var contents = await _nextcloudService.ListFolderContentsAsync(path);

                // Descending order on a bool puts true first, so a folder "zeta" is listed above a
                // file "a.md". The query is lazy and is evaluated when the ListView enumerates it.
                var sortedContents = from item in contents
                                     orderby item.IsDirectory descending, item.Name ascending
                                     select item;

                FolderListView.ItemsSource = sortedContents;
                _currentPath = path;
                // Only the displayed text is unescaped: "/My%20Docs" shows as "/My Docs", while
                // _currentPath keeps the escaped form for later service calls.
                CurrentPathTextBlock.Text = $"Path: {Uri.UnescapeDataString(_currentPath)}";
                UpButton.IsEnabled = _currentPath != "/";
            }
            catch (Exception ex)
            {
                // The Up button was disabled by SetLoadingState(true), and the finally block does
                // not re-enable it, so it stays disabled until a later load succeeds.
                MessageBox.Show($"Error loading folder: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                CurrentPathTextBlock.Text = "Error loading folder";
                FolderListView.ItemsSource = null;
            }
            finally
            {
                SetLoadingState(false);
            }
        }

        /// <summary>
        /// When loading ends, New Folder and Refresh are re-enabled without conditions and Select
        /// follows UpdateButtonEnabledState. Up is not restored here; LoadFolderContentsAsync sets
        /// it on success.
        /// </summary>
        private void SetLoadingState(bool isLoading)
        {
            if (isLoading)
            {
                CurrentPathTextBlock.Text = "Loading...";
                FolderListView.ItemsSource = null;
                UpButton.IsEnabled = false;
                SelectButton.IsEnabled = false;
                NewFolderButton.IsEnabled = false;
                RefreshButton.IsEnabled = false;
            }
            else
            {
                // This is enabled even in Open mode, where the button is collapsed;
                // NewFolderButton_Click refuses that case anyway.
                NewFolderButton.IsEnabled = true;
                RefreshButton.IsEnabled = true;
                UpdateButtonEnabledState();
            }
        }

        /// <summary>
        /// Clicking the source that is already active does nothing. Switching to Cloud always
        /// reloads the root, so the folder browsed before is not kept.
        /// </summary>
        private async void SourceButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.Tag is DialogSource source)
            {
                if (source != _currentSource)
                {
                    _currentSource = source;
                    UpdateSourceMode();

                    if (_currentSource == DialogSource.Cloud)
                    {
                        await LoadFolderContentsAsync("/");
                    }
                }
            }
        }

        /// <summary>
        /// This only swaps visibility; the cloud list keeps its items while hidden in Local mode.
        /// </summary>
        private void UpdateSourceMode()
        {
            // Create local mode UI elements if they don't exist
            if (LocalInstructions == null)
            {
                // Runs once, because the first call creates the text block and later calls find it
                // set.
                CreateLocalInstructions();
            }
            switch (_currentSource)
            {
                case DialogSource.Local:
                    // Hide cloud UI, show local instructions
                    FolderListSection.Visibility = Visibility.Collapsed;
                    FolderPathSection.Visibility = Visibility.Collapsed;
                    FolderListView.Visibility = Visibility.Collapsed;
                    UpButton.Visibility = Visibility.Collapsed;
                    RefreshButton.Visibility = Visibility.Collapsed;
                    CurrentPathTextBlock.Text = "Local file system";
                    NewFolderButton.Visibility = Visibility.Collapsed;
                    // The null-forgiving operator relies on the lazy creation just above.
                    LocalInstructions!.Visibility = Visibility.Visible;
                    break;

                case DialogSource.Cloud:
                    // Show cloud UI, hide local instructions
                    FolderListSection.Visibility = Visibility.Visible;
                    FolderPathSection.Visibility = Visibility.Visible;
                    FolderListView.Visibility = Visibility.Visible;
                    UpButton.Visibility = Visibility.Visible;
                    RefreshButton.Visibility = Visibility.Visible;
                    LocalInstructions!.Visibility = Visibility.Collapsed;
                    // New Folder is offered only for cloud saves, matching the check in
                    // NewFolderButton_Click.
                    NewFolderButton.Visibility = _action == DialogAction.Save ? Visibility.Visible : Visibility.Collapsed;
                    break;
            }

            UpdateButtonEnabledState();
        }

        /// <summary>
        /// In Local mode Select is always enabled, because the system file dialog does the picking.
        /// In cloud Open mode it needs a selected non-folder whose name passes IsMarkdownFile. In
        /// cloud Save mode it saves into the current folder, so no selection is needed.
        /// </summary>
        private void UpdateButtonEnabledState()
        {
            if (_currentSource == DialogSource.Local)
            {
                SelectButton.IsEnabled = true;
            }
            else // Cloud mode
            {
                if (_action == DialogAction.Open)
                {
                    SelectButton.IsEnabled = (FolderListView.SelectedItem is NextcloudItem selectedItem &&
                                            !selectedItem.IsDirectory &&
                                            IsMarkdownFile(selectedItem.Name));
                }
                else // Save
                {
                    SelectButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// The text block starts collapsed and is placed in the same row, column and spans as
        /// FolderListSection, so it fills that space when the list is hidden.
        /// </summary>
        private void CreateLocalInstructions()
        {
            FolderListSection.Visibility = Visibility.Collapsed;

            LocalInstructions = new TextBlock
            {
                Text = _action == DialogAction.Open
                    ? "Click 'Open' to browse for a local file"
                    : "Click 'Save Here' to choose a local save location",
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(20, 0, 20, 20),
                Foreground = (Brush)FindResource("OnSurfaceVariantBrush"),
                FontSize = 14,
                Visibility = Visibility.Collapsed
            };

            var mainGrid = this.Content as Grid;
            if (mainGrid != null)
            {
                // This reads the position after AddSourceToggleButtons has shifted rows, because
                // SetupUIForMode calls that method before UpdateSourceMode.
                var row = Grid.GetRow(FolderListSection);
                var rowSpan = Grid.GetRowSpan(FolderListSection);
                var column = Grid.GetColumn(FolderListSection);
                var columnSpan = Grid.GetColumnSpan(FolderListSection);
                Grid.SetRow(LocalInstructions, row);
                Grid.SetRowSpan(LocalInstructions, rowSpan);
                Grid.SetColumn(LocalInstructions, column);
                Grid.SetColumnSpan(LocalInstructions, columnSpan);
                mainGrid.Children.Add(LocalInstructions);
            }
        }

        /// <summary>
        /// Which operation runs depends only on the current source; the Open/Save split happens
        /// inside each handler.
        /// </summary>
        private async void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            if (_currentSource == DialogSource.Local)
            {
                await HandleLocalOperation();
            }
            else
            {
                await HandleCloudOperation();
            }
        }

        /// <summary>
        /// If the user cancels the system dialog, this dialog stays open. Save writes nothing here;
        /// it only returns the chosen path in LocalFilePath.
        /// </summary>
        private async Task HandleLocalOperation()
        {
            if (_action == DialogAction.Open)
            {
                var openDialog = new OpenFileDialog
                {
                    Filter = "Markdown files (*.md)|*.md|All files (*.*)|*.*",
                    Title = "Open Markdown File"
                };

                if (openDialog.ShowDialog() == true)
                {
                    try
                    {
                        LocalFilePath = openDialog.FileName;
                        // LocalFilePath is set before the read, so after a read error it still
                        // holds the path, though DialogResult stays unset and the dialog remains
                        // open.
                        FileContentResult = await File.ReadAllTextAsync(LocalFilePath);
                        DialogResult = true;
                        Close();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Error reading file: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            else // Save
            {
                // With DefaultExt set, a name typed without an extension gets ".md" added.
                var saveDialog = new SaveFileDialog
                {
                    Filter = "Markdown files (*.md)|*.md|All files (*.*)|*.*",
                    Title = "Save Markdown File",
                    DefaultExt = ".md"
                };

                if (saveDialog.ShowDialog() == true)
                {
                    LocalFilePath = saveDialog.FileName;
                    DialogResult = true;
                    Close();
                }
            }
        }

        /// <summary>
        /// Open needs a selected non-folder; unlike the Select button's enabled state, this check
        /// does not test the extension.
        /// </summary>
        private async Task HandleCloudOperation()
        {
            if (_action == DialogAction.Open)
            {
                var selectedItem = FolderListView.SelectedItem as NextcloudItem;
                if (selectedItem != null && !selectedItem.IsDirectory)
                {
                    ResultPath = selectedItem.FullPath;

                    // The cache is filled only by hover previews, so a file never previewed
                    // returns null content.
                    if (_contentCache.TryGetValue(selectedItem.FullPath, out var cachedContent))
                    {
                        FileContentResult = cachedContent;
                    }
                    else
                    {
                        FileContentResult = null; // We'll need to load it
                    }

                    DialogResult = true;
                    Close();
                }
            }
            else // Save
            {
                ResultPath = _currentPath;
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Double-clicking a folder opens it in any mode. A markdown file in Open mode is accepted
        /// as Select would accept it, and other files do nothing.
        /// </summary>
        private async void FolderListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selectedItem = FolderListView.SelectedItem as NextcloudItem;
            if (selectedItem is not null)
            {
                if (selectedItem.IsDirectory)
                {
                    await LoadFolderContentsAsync(selectedItem.FullPath);
                }
                else if (_action == DialogAction.Open && IsMarkdownFile(selectedItem.Name))
                {
                    ResultPath = selectedItem.FullPath;

                    if (_contentCache.TryGetValue(selectedItem.FullPath, out var cachedContent))
                    {
                        FileContentResult = cachedContent;
                    }
                    else
                    {
                        FileContentResult = null; // Will need to load it
                    }

                    DialogResult = true;
                    Close();
                }
            }
        }

        /// <summary>
        /// Re-evaluates Select, because in cloud Open mode it depends on the selected item.
        /// </summary>
        private void FolderListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateButtonEnabledState();
        }

        /// <summary>
        /// Example: "/a/b/c" splits into [a, b, c] and gives "/a/b", while "/a" gives "/". Empty
        /// parts are dropped, so "/a/b/" also gives "/a".
        /// </summary>
        private async void UpButton_Click(object sender, RoutedEventArgs e)
        {
            if (_currentPath == "/") return;
            var pathParts = _currentPath.Split('/', StringSplitOptions.RemoveEmptyEntries);
            var parentPath = pathParts.Length <= 1 ? "/" : "/" + string.Join("/", pathParts[..^1]);
            await LoadFolderContentsAsync(parentPath);
        }

        private async void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the cache means changed files are downloaded again on hover, and
            // FileContentResult stays null for files not previewed again.
            _contentCache.Clear(); // Clear cache on refresh

            await LoadFolderContentsAsync(_currentPath);
        }

        /// <summary>
        /// InputBox returns an empty string when cancelled, so cancelling returns without a
        /// message; only a non-blank name with invalid characters shows a warning.
        /// </summary>
        private async void NewFolderButton_Click(object sender, RoutedEventArgs e)
        {
            if (_currentSource == DialogSource.Local || _action == DialogAction.Open)
            {
                MessageBox.Show("New folder creation is only available for cloud save operations.",
                               "Action Not Allowed", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            string? folderName = Microsoft.VisualBasic.Interaction.InputBox(
                "Enter the name for the new folder:", "Create New Folder", "New Folder");

            // GetInvalidFileNameChars includes the path separators, so a name cannot create nested
            // folders.
            if (string.IsNullOrWhiteSpace(folderName) || folderName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                if (!string.IsNullOrWhiteSpace(folderName))
                    MessageBox.Show("Invalid folder name. Please avoid special characters.",
                                   "Invalid Name", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Example: at "/" the name "Notes" gives "/Notes"; at "/Docs/" it gives "/Docs/Notes".
            string newFolderPath = (_currentPath == "/" ? "/" : _currentPath.TrimEnd('/') + "/") + folderName;

            try
            {
                // A false result and a thrown exception are reported differently; only success
                // reloads the current folder so the new folder appears.
                if (await _nextcloudService.CreateFolderAsync(newFolderPath))
                {
                    await LoadFolderContentsAsync(_currentPath);
                }
                else
                {
                    MessageBox.Show("Could not create the folder on Nextcloud. It might already exist or you lack permissions.",
                                   "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"An error occurred: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Leaves every result property unset.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        // Hover and cleanup logic
        private void FolderListView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Walks up from the element under the mouse to its row; over empty list space this
            // finds nothing and nothing happens.
            var itemContainer = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
            var item = itemContainer?.DataContext as NextcloudItem;

            if (item is not null)
            {
                // Only show preview for cloud markdown files in open mode
                if (_currentSource == DialogSource.Cloud && _action == DialogAction.Open && !item.IsDirectory && IsMarkdownFile(item.Name))
                {
                    // Check if we already have a tooltip for this item
                    if (itemContainer?.ToolTip is not ToolTip currentTooltip || currentTooltip.DataContext != item)
                    {
                        // A new load starts only when the row has no tooltip or its tooltip
                        // belongs to another item, so mouse moves within one row do not restart
                        // it. After a cancelled load the tooltip is removed, so the next move
                        // starts again.
                        HandleItemHover(itemContainer!, item);
                    }
                }
                else
                {
                    // Clear any tooltip for non-markdown files, local files, or restricted operations
                    ToolTipService.SetToolTip(itemContainer, null);
                    // Rows that get no preview also stop any scrolling left running by a previous
                    // tooltip.
                    StopAutoScroll();
                }
            }
        }

        private void FolderListView_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the list stops scrolling, but the tooltips stay attached to their rows.
            StopAutoScroll();
        }

        /// <summary>
        /// Each call cancels the previous hover's token, so only the latest hover finishes. A
        /// "Loading preview..." tooltip is shown at once and the 300 ms delay filters brief passes.
        /// Cancellation removes the tooltip, and any other error shows its message inside it.
        /// </summary>
        private async void HandleItemHover(ListViewItem itemContainer, NextcloudItem item)
        {
            _contentLoadCts?.Cancel();
            _contentLoadCts = new CancellationTokenSource();
            var token = _contentLoadCts.Token;

            try
            {
                ToolTipService.SetToolTip(itemContainer, null);

                // Set initial preview state
                item.ContentPreview = "Loading preview...";
                var tooltip = CreateScrollableTooltip(item);
                ToolTipService.SetToolTip(itemContainer, tooltip);

                // This throws OperationCanceledException if a newer hover cancels the token during
                // the wait.
                await Task.Delay(300, token);

                token.ThrowIfCancellationRequested();

                // Load content (with caching)
                string? finalContent;
                if (!_contentCache.TryGetValue(item.FullPath, out finalContent))
                {
                    finalContent = await _nextcloudService.DownloadFileAsStringAsync(item.FullPath);
                    // The download call takes no token, so cancellation is only noticed after it
                    // returns; the result is discarded and the tooltip cleared, so hovering the
                    // item again loads it anew.
                    token.ThrowIfCancellationRequested();

                    // A null download is cached as placeholder text, so the next hover shows that
                    // text instead of downloading again.
                    _contentCache[item.FullPath] = finalContent ?? "No content available.";
                }

                // Truncate large files for memory efficiency
                var displayContent = finalContent;
                // Length counts characters: a 60,000-character file shows its first 51,200
                // characters followed by the truncation marker.
                if (displayContent?.Length > MAX_PREVIEW_SIZE)
                {
                    displayContent = displayContent.Substring(0, MAX_PREVIEW_SIZE) + "\n\n... (truncated)";
                }

                item.ContentPreview = displayContent;

                // Update tooltip with content
                var updatedTooltip = CreateScrollableTooltip(item);
                ToolTipService.SetToolTip(itemContainer, updatedTooltip);
            }
            catch (OperationCanceledException)
            {
                // The tooltip is cleared so the check in FolderListView_PreviewMouseMove lets the
                // next hover reload it.
                ToolTipService.SetToolTip(itemContainer, null);
            }
            catch (Exception ex)
            {
                // The error text goes into the item's preview; it is not cached, so a later hover
                // retries the download.
                item.ContentPreview = "Error loading preview: " + ex.Message;
                var errorTooltip = CreateScrollableTooltip(item);
                ToolTipService.SetToolTip(itemContainer, errorTooltip);
            }
        }

        // Tooltip creation with proper styling
        private ToolTip CreateScrollableTooltip(NextcloudItem item)
        {
            // The text is bound one way to the item's ContentPreview and sits in a scroll viewer
            // capped at 200 pixels, so long previews overflow and can be auto-scrolled.
            var scrollViewer = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                MaxHeight = 200
            };

            var textBlock = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Foreground = (Brush)FindResource("OnSurfaceVariantBrush"),
                FontFamily = new FontFamily("Consolas, Monaco, 'Courier New', monospace"),
                FontSize = 12,
                DataContext = item
            };

            textBlock.SetBinding(TextBlock.TextProperty,
                new System.Windows.Data.Binding("ContentPreview")
                {
                    Source = item,
                    Mode = System.Windows.Data.BindingMode.OneWay
                });

            scrollViewer.Content = textBlock;

            var border = new Border
            {
                Width = 350,
                MaxHeight = 200,
                Padding = new Thickness(12),
                Child = scrollViewer,
                Background = (Brush)FindResource("SurfaceBrush"),
                BorderBrush = (Brush)FindResource("OutlineBrush"),
                BorderThickness = new Thickness(1)
            };

            var tooltip = new ToolTip
            {
                Content = border,
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(0),
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                HorizontalOffset = 10,
                DataContext = item
            };

            // Opening a tooltip starts scrolling its own viewer, while closing any tooltip stops
            // the one shared timer.
            tooltip.Opened += (s, e) => StartAutoScroll(scrollViewer);
            tooltip.Closed += (s, e) => StopAutoScroll();

            return tooltip;
        }

        /// <summary>
        /// Nothing happens unless the content overflows. After resetting to the top it waits a
        /// second, then starts the timer only if this viewer is still current; a StopAutoScroll or
        /// a newer start during the wait changes _currentScrollViewer and blocks the old start.
        /// </summary>
        private async void StartAutoScroll(ScrollViewer scrollViewer)
        {
            StopAutoScroll();
            if (scrollViewer.ScrollableHeight <= 0) return;

            _currentScrollViewer = scrollViewer;
            _scrollDirection = 1;
            scrollViewer.ScrollToTop();

            await Task.Delay(TimeSpan.FromSeconds(1));
            if (_currentScrollViewer == scrollViewer)
            {
                _scrollTimer?.Start();
            }
        }

        private void StopAutoScroll()
        {
            // Clearing the viewer also makes any tick already queued return early.
            _scrollTimer?.Stop();
            _currentScrollViewer = null;
        }

        /// <summary>
        /// The offset moves back and forth between the ends. Example with ScrollableHeight 101:
        /// going down from 100 gives 102, which is clamped to 101 and reverses; going up it reaches
        /// 1, then -1 is clamped to 0 and reverses again.
        /// </summary>
        private void ScrollTimer_Tick(object? sender, EventArgs e)
        {
            if (_currentScrollViewer == null) return;

            double newVerticalOffset = _currentScrollViewer.VerticalOffset + (_scrollSpeed * _scrollDirection);

            if (_scrollDirection > 0 && newVerticalOffset >= _currentScrollViewer.ScrollableHeight)
            {
                newVerticalOffset = _currentScrollViewer.ScrollableHeight;
                _scrollDirection = -1;
            }
            else if (_scrollDirection < 0 && newVerticalOffset <= 0)
            {
                newVerticalOffset = 0;
                _scrollDirection = 1;
            }

            _currentScrollViewer.ScrollToVerticalOffset(newVerticalOffset);
        }

        /// <summary>
        /// The starting element itself is returned if it is already a T; otherwise the visual
        /// parents are walked up, and null comes back if none matches.
        /// </summary>
        private static T? FindAncestor<T>(DependencyObject? current) where T : class
        {
            while (current != null)
            {
                if (current is T ancestor)
                    return ancestor;
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// The check is case-insensitive: "Notes.MD" and "a.markdown" pass, while "notes.txt" does
        /// not.
        /// </summary>
        private static bool IsMarkdownFile(string fileName) => fileName.EndsWith(".md", StringComparison.OrdinalIgnoreCase) ||
            fileName.EndsWith(".markdown", StringComparison.OrdinalIgnoreCase);

        // Cleanup on window close
        public void Dispose()
        {
            // OnClosed calls this. A second call finds the token source and timer null and skips
            // them. The result properties are not touched, so callers can still read them after
            // ShowDialog returns.
            _contentLoadCts?.Cancel();
            _contentLoadCts?.Dispose();
            _contentLoadCts = null;

            _scrollTimer?.Stop();
            _scrollTimer = null;

            _contentCache?.Clear();
            _currentScrollViewer = null;
            LocalInstructions = null;
        }

        /// <summary>
        /// Dispose runs before the base handler, so pending preview work is cancelled and the timer
        /// stopped once the window closes.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Dispose();
            base.OnClosed(e);
        }
    }
}

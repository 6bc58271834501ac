/*
 * Wraps a WebDAV client rooted at a Nextcloud user's files endpoint, and NextcloudItem is one row
 * of a folder listing. Each method strips leading slashes so paths resolve against that base
 * address. Listing and download throw on a failed response, while folder creation, upload and
 * overwrite return the success flag.
 */
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;
using WebDav;

namespace MarkupCustom.Services;
/// <summary>
/// Only ContentPreview raises PropertyChanged, and only when the new value differs from the old
/// one.
/// </summary>
public sealed class NextcloudItem : INotifyPropertyChanged
{
    private string? _contentPreview;
    public string Name { get; set; }
    public string FullPath { get; set; }
    public bool IsDirectory { get; set; }

    public string? ContentPreview
    {
        get => _contentPreview;
        set
        {
            if (_contentPreview != value)
            {
                _contentPreview = value;
                OnPropertyChanged(nameof(ContentPreview));
            }
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
public class NextcloudService
{
    private readonly IWebDavClient _client;
    private readonly string _baseUri;

    public NextcloudService(string baseUri, string username, string appPassword)
    {
        // A base "X/" with user "u" gives "X/remote.php/dav/files/u/"; the trailing slash makes
        // relative paths append under the user folder instead of replacing its last segment.
        _baseUri = baseUri.TrimEnd('/') + "/remote.php/dav/files/" + username + "/";

        var options = new WebDavClientParams
        {
            BaseAddress = new Uri(_baseUri),
            Credentials = new NetworkCredential(username, appPassword)
        };
        _client = new WebDavClient(options);
    }

    public async Task<IEnumerable<NextcloudItem>> ListFolderContentsAsync(string path)
    {
        // Remove leading '/' if present
        string relativePath = path.TrimStart('/');

        // "/Docs" and "Docs" both become "Docs", and "" lists the user's root folder.
        var response = await _client.Propfind(relativePath);

        if (!response.IsSuccessful)
            throw new Exception($"Failed to list folder: {response.Description}");

        // The query is lazy: names and paths are built each time the result is enumerated, working
        // on the response already fetched.
        var items = response.Resources
            .Skip(1) // Skip the first resource which is actual folder, not subfolders/files
            .Select(r =>
            {
                // A resource URI ending "Docs/My%20File.md" yields "My%20File.md", which unescapes
                // to "My File.md".
                var name = Path.GetFileName(r.Uri.TrimEnd('/')); // Remove trailing slash, then get name
                name = Uri.UnescapeDataString(name); // Decode escaped characters

                // Normalize paths to use forward slashes only
                var fullPath = Path.Combine(path, name)
                                  .Replace('\\', '/'); // ensure forward slashes

                return new NextcloudItem
                {
                    Name = name,
                    FullPath = fullPath,
                    IsDirectory = r.IsCollection
                };
            })
            .OrderByDescending(i => i.IsDirectory) // Folders first
            .ThenBy(i => i.Name);

        return items;
    }

    public async Task<bool> CreateFolderAsync(string fullPath)
    {
        string relativePath = fullPath.TrimStart('/');

        var response = await _client.Mkcol(relativePath);
        return response.IsSuccessful;
    }

    /// <summary>
    /// remotePath is a folder, and the file keeps its local name, e.g. "/Docs" and a local "a.md"
    /// are sent to "Docs/a.md".
    /// </summary>
    public async Task<bool> UploadFileAsync(string localFilePath, string remotePath)
    {
        using var stream = File.OpenRead(localFilePath);
        var fileName = Path.GetFileName(localFilePath);
        var remoteFilePath = Path.Combine(remotePath, fileName).Replace('\\', '/');

        // We need str without leading /
        string targetRelativePath = remoteFilePath.TrimStart('/');

        var response = await _client.PutFile(targetRelativePath, stream, "application/octet-stream");
        return response.IsSuccessful;
    }

    public async Task<string> DownloadFileAsStringAsync(string remoteFilePath)
    {
        string relativePath = remoteFilePath.TrimStart('/');

        var response = await _client.GetRawFile(relativePath);

        if (!response.IsSuccessful)
            throw new Exception($"Failed to download file: {response.Description}");

        // StreamReader decodes as UTF-8 unless the stream starts with a byte order mark naming
        // another encoding.
        using var reader = new StreamReader(response.Stream);
        return await reader.ReadToEndAsync();
    }

    /// <summary>
    /// Unlike UploadFileAsync, this takes the full remote file path, so the remote name need not
    /// match the local one.
    /// </summary>
    public async Task<bool> OverwriteRemoteFileAsync(string localFilePath, string fullRemoteFilePath)
    {
        // WebDAV expects remote path relative, without leading slash
        string relativePath = fullRemoteFilePath.TrimStart('/');

        using var stream = File.OpenRead(localFilePath);

        var response = await _client.PutFile(relativePath, stream, "application/octet-stream");
        return response.IsSuccessful;
    }
}

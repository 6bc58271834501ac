/*
 * Tests NextcloudService against one server process, shared through the NextcloudServer fixture,
 * so each test works under its own remote path, such as /list, /created, /upload or /over.md. The
 * tests upload files written by LocalFile and then read them back by listing or downloading.
 * Failures must show either as exceptions whose messages start with a fixed phrase or as false
 * results.
 */
using MarkupCustom.Services;

namespace MarkupCustom.Tests;

/// <summary>
/// xUnit creates one NextcloudServer for all tests in this class and disposes it after the last
/// one.
/// </summary>
public class NextcloudServiceTests : IClassFixture<NextcloudServer>
{
    private readonly NextcloudServer _server;

    public NextcloudServiceTests(NextcloudServer server)
    {
        _server = server;
    }

    private string LocalFile(string name, string content)
    {
        // Each call gets its own temporary folder, so the file keeps exactly the given name, and
        // the upload keeps that name remotely: "a b.md" lands as /list/a b.md.
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
        File.WriteAllText(path, content);
        return path;
    }

    [Fact]
    public async Task ListingLeavesOutTheFolderAndPutsFoldersFirstWithUnescapedNames()
    {
        var service = _server.Service();
        await service.CreateFolderAsync("/list");
        await service.CreateFolderAsync("/list/z folder");
        await service.UploadFileAsync(LocalFile("a b.md", "text"), "/list");

        var items = await service.ListFolderContentsAsync("/list");

        // Sequence equality also checks the order, so "z folder" must come before "a b.md" even
        // though it sorts later alphabetically.
        Assert.Equal(
            new[] { ("z folder", "/list/z folder", true), ("a b.md", "/list/a b.md", false) },
            items.Select(i => (i.Name, i.FullPath, i.IsDirectory)));
    }

    [Fact]
    public async Task CreatedFolderIsListed()
    {
        var service = _server.Service();

        Assert.True(await service.CreateFolderAsync("/created"));

        Assert.Contains(await service.ListFolderContentsAsync("/"), i => i.Name == "created" && i.IsDirectory);
    }

    [Fact]
    public async Task UploadedFileDownloadsFromItsFolder()
    {
        var service = _server.Service();
        await service.CreateFolderAsync("/upload");

        // The accented letter and the emoji check that the text comes back as the same string
        // after the upload and the download.
        Assert.True(await service.UploadFileAsync(LocalFile("notes.md", "# Notes é 😊\n"), "/upload"));

        Assert.Equal("# Notes é 😊\n", await service.DownloadFileAsStringAsync("/upload/notes.md"));
    }

    [Fact]
    public async Task OverwrittenFileReturnsTheNewContent()
    {
        var service = _server.Service();
        // The old content is longer than the new, so getting back exactly "new" shows that no tail
        // of the old file is left.
        await service.UploadFileAsync(LocalFile("over.md", "old content that is longer"), "/");

        Assert.True(await service.OverwriteRemoteFileAsync(LocalFile("draft.md", "new"), "/over.md"));

        Assert.Equal("new", await service.DownloadFileAsStringAsync("/over.md"));
    }

    [Fact]
    public async Task MissingPathsThrow()
    {
        var service = _server.Service();

        var list = await Assert.ThrowsAsync<Exception>(() => service.ListFolderContentsAsync("/missing"));
        Assert.StartsWith("Failed to list folder", list.Message);
        var download = await Assert.ThrowsAsync<Exception>(() => service.DownloadFileAsStringAsync("/missing.md"));
        Assert.StartsWith("Failed to download file", download.Message);
    }

    [Fact]
    public async Task WrongPasswordFails()
    {
        var service = _server.Service("wrong");

        var list = await Assert.ThrowsAsync<Exception>(() => service.ListFolderContentsAsync("/"));
        Assert.StartsWith("Failed to list folder", list.Message);
        Assert.False(await service.UploadFileAsync(LocalFile("denied.md", "text"), "/"));
        // Looks in the server's folder directly, since a false result alone would not show whether
        // the file was written anyway.
        Assert.False(File.Exists(Path.Combine(_server.Folder, "denied.md")));
    }
}

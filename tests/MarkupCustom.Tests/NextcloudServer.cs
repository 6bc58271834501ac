/*
 * Runs the bash serve script found under stubs/nextcloud as a child process that serves a new
 * temporary folder on a loopback port, so that the tests can share it as a fixture. The
 * constructor returns once a TCP connect succeeds, and Dispose kills the process and removes the
 * folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using MarkupCustom.Services;

namespace MarkupCustom.Tests;

/// <summary>
/// Starts the Nextcloud stand-in (stubs/nextcloud/serve) on a free port with a temporary folder,
/// and stops it at the end.
/// </summary>
public sealed class NextcloudServer : IDisposable
{
    public const string User = "editor";
    public const string Password = "secret";

    private readonly Process _process;

    public string Folder { get; } = Directory.CreateTempSubdirectory("nextcloud-").FullName;
    public string Url { get; }

    public NextcloudServer()
    {
        int port = FreePort();
        Url = $"http://127.0.0.1:{port}";
        var start = new ProcessStartInfo("bash") { ArgumentList = { ServeScript(), Folder, port.ToString(), User, Password } };
        _process = Process.Start(start)!;

        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (true)
        {
            try
            {
                using var client = new TcpClient();
                client.Connect(IPAddress.Loopback, port);
                return;
            }
            catch (SocketException) when (DateTime.UtcNow < deadline && !_process.HasExited)
            {
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// Passing a different password lets tests check that a login is refused.
    /// </summary>
    public NextcloudService Service(string password = Password) => new(Url, User, password);

    public void Dispose()
    {
        // Killing the whole tree also ends what bash started, not just bash itself.
        _process.Kill(entireProcessTree: true);
        _process.WaitForExit();
        Directory.Delete(Folder, recursive: true);
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string ServeScript()
    {
        // Walks up from the build output folder until one contains stubs/nextcloud/serve.
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            string script = Path.Combine(dir.FullName, "stubs", "nextcloud", "serve");
            if (File.Exists(script))
                return script;
        }
        throw new FileNotFoundException("stubs/nextcloud/serve not found above " + AppContext.BaseDirectory);
    }
}

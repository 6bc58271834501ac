using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace MarkupCustom.Services;
/// <summary>
/// Registers the editor under the current user's Software\Classes only, so no elevation is needed
/// and other users are untouched.
/// </summary>
public static class FileAssociationService
{
    private const string APP_ID = "NoSuitNeededEditor";
    private const string APP_NAME = "No Suit Needed Editor";
    private const string FILE_EXTENSION = ".md";

    // Tell Windows Explorer that a file association has changed
    [System.Runtime.InteropServices.DllImport("shell32.dll")]
    private static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

    public static bool IsAssociatedWithMarkdown()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey($@"Software\Classes\{FILE_EXTENSION}");
            // The .md key's default value holds the ProgID; the association counts as ours only
            // when it equals APP_ID exactly.
            return key?.GetValue("")?.ToString() == APP_ID;
        }
        catch
        {
            // A missing or unreadable key reads as "not associated" rather than surfacing an
            // error.
            return false;
        }
    }

    public static void AssociateWithMarkdown()
    {
        try
        {
            // MainModule can be null or empty, in which case nothing is registered rather than
            // writing a command with no program path.
            string? exePath = Process.GetCurrentProcess().MainModule?.FileName;
            if (string.IsNullOrEmpty(exePath)) return;

            // 1. Define the Application ID
            // Path: HKEY_CURRENT_USER\Software\Classes\NoSuitNeededEditor
            using (RegistryKey? appKey = Registry.CurrentUser.CreateSubKey($@"Software\Classes\{APP_ID}"))
            {
                appKey.SetValue("", APP_NAME);
                appKey.SetValue("FriendlyTypeName", APP_NAME);

                // Set the Icon (uses the first icon inside your EXE)
                using (RegistryKey? iconKey = appKey.CreateSubKey("DefaultIcon"))
                {
                    iconKey.SetValue("", $"{exePath},0");
                }

                // Set the "Open" command
                // Path: HKEY_CURRENT_USER\Software\Classes\NoSuitNeededEditor\shell\open\command
                using (RegistryKey? commandKey = appKey.CreateSubKey(@"shell\open\command"))
                {
                    // Both the exe path and %1 are quoted so paths containing spaces reach the
                    // program as a single argument each.
                    commandKey.SetValue("", $"\"{exePath}\" \"%1\"");
                }
            }

            // 2. Associate .md with that ID
            // Path: HKEY_CURRENT_USER\Software\Classes\.md
            using (RegistryKey? extKey = Registry.CurrentUser.CreateSubKey($@"Software\Classes\{FILE_EXTENSION}"))
            {
                // Written after the ProgID exists so .md never points at a class that has no open
                // command.
                extKey.SetValue("", APP_ID);
            }

            // 3. Notify system (Refresh icons/associations)
            SHChangeNotify(0x08000000, 0x0000, IntPtr.Zero, IntPtr.Zero);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Failed to associate file type: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    /// <summary>
    /// The class key goes first; the .md mapping (the key's default value) is then deleted only
    /// when it still names APP_ID, leaving another program's association intact.
    /// </summary>
    public static void RemoveAssociation()
    {
        try
        {
            // Remove the APP_ID class
            Registry.CurrentUser.DeleteSubKeyTree($@"Software\Classes\{APP_ID}", false);

            // Remove the .md extension mapping ONLY if it points to us; the key stays, as the shell
            // keeps subkeys such as OpenWithProgids under it.
            if (IsAssociatedWithMarkdown())
            {
                using RegistryKey? extKey = Registry.CurrentUser.OpenSubKey($@"Software\Classes\{FILE_EXTENSION}", true);
                extKey?.DeleteValue("", false);
            }

            // Same shell refresh as in AssociateWithMarkdown, so Explorer drops the old icon and
            // open action.
            SHChangeNotify(0x08000000, 0x0000, IntPtr.Zero, IntPtr.Zero);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Failed to remove file association: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

}

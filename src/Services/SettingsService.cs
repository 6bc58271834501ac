using MarkupCustom.Models;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace MarkupCustom.Services;
/// <summary>
/// Stores connection settings as JSON in %AppData%\&lt;appName&gt;\settings.json, with the password
/// protected by DPAPI for the current Windows user.
/// </summary>
public class SettingsService
{
    private readonly string _filePath;
    /// <summary>
    /// The same entropy must be used to Protect and Unprotect; changing it makes existing saved
    /// passwords unreadable.
    /// </summary>
    private static readonly byte[] s_entropy = Encoding.UTF8.GetBytes("SETTINGS_ENTROPY_PLACEHOLDER");

    public SettingsService(string appName)
    {
        string dir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            appName);
        // CreateDirectory does nothing when the folder already exists, so this runs safely on
        // every start.
        Directory.CreateDirectory(dir);

        _filePath = Path.Combine(dir, "settings.json");
    }

    public Settings LoadSettings()
    {
        // When there is no file yet, defaults are returned, so the first run needs no setup.
        if (!File.Exists(_filePath))
            return new Settings();

        try
        {
            string json = File.ReadAllText(_filePath);
            var protectedData = JsonSerializer.Deserialize<ProtectedSettingsData>(json);

            if (protectedData == null)
                return new Settings();

            byte[] encryptedBytes = Convert.FromBase64String(protectedData.EncryptedPassword);
            // CurrentUser scope means only the same Windows account can decrypt; a copied file fails
            // here and loads as defaults.
            byte[] decryptedBytes = ProtectedData.Unprotect(
                encryptedBytes,
                s_entropy,
                DataProtectionScope.CurrentUser);

            string decryptedPassword = Encoding.UTF8.GetString(decryptedBytes);

            return new Settings
            {
                NextcloudUrl = protectedData.NextcloudUrl,
                Username = protectedData.Username,
                Password = decryptedPassword,
                HasPromptedForFileAssociation = protectedData.HasPromptedForFileAssociation
            };
        }
        catch (Exception ex) when (ex is JsonException or FormatException or ArgumentException or CryptographicException)
        {
            // A corrupt file, or one that another Windows account saved, loads as defaults, so the
            // editor still starts and the Settings window can save new values over it.
            return new Settings();
        }
    }

    public void SaveSettings(Settings settings)
    {
        // UTF-8 is used here and on load, so the round trip returns the same string; a fresh
        // Settings has no password yet and saves an empty one.
        byte[] passwordBytes = Encoding.UTF8.GetBytes(settings.Password ?? "");
        byte[] encryptedBytes = ProtectedData.Protect(
            passwordBytes,
            s_entropy,
            DataProtectionScope.CurrentUser);

        string encryptedBase64 = Convert.ToBase64String(encryptedBytes);

        var protectedData = new ProtectedSettingsData
        {
            NextcloudUrl = settings.NextcloudUrl,
            Username = settings.Username,
            EncryptedPassword = encryptedBase64,
            HasPromptedForFileAssociation = settings.HasPromptedForFileAssociation
        };

        string json = JsonSerializer.Serialize(
            protectedData,
            new JsonSerializerOptions { WriteIndented = true });

        // The whole file is rewritten on each save.
        File.WriteAllText(_filePath, json);
    }

    private class ProtectedSettingsData
    {
        public string NextcloudUrl { get; set; }
        public string Username { get; set; }
        public string EncryptedPassword { get; set; } // Base64 encrypted
        public bool HasPromptedForFileAssociation { get; set; }
    }
}

/*
 * Writes text that is not valid JSON into the settings file under a unique app name, then checks
 * that LoadSettings returns defaults instead of throwing. The write relies on the SettingsService
 * constructor having created that folder.
 */
using MarkupCustom.Services;

namespace MarkupCustom.Tests;

public class SettingsServiceTests
{
    [Fact]
    public void CorruptSettingsFileLoadsAsDefaults()
    {
        string appName = "MarkupCustomTests-" + Guid.NewGuid();
        var service = new SettingsService(appName);
        string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appName);
        try
        {
            File.WriteAllText(Path.Combine(dir, "settings.json"), "{ not json");

            var settings = service.LoadSettings();

            Assert.Null(settings.NextcloudUrl);
            Assert.False(settings.HasPromptedForFileAssociation);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}

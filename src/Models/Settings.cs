/*
 * In-memory settings; the password stays plain here, and SettingsService encrypts only it when
 * saving.
 */
namespace MarkupCustom.Models;
public class Settings
{
    public string NextcloudUrl { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public bool HasPromptedForFileAssociation { get; set; }
}

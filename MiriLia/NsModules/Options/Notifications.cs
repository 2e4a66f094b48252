/*
 * Appends a notification to a JSON list kept beside the settings file: each call reads the whole
 * list, adds the entry and writes the whole file again.
 */
using MiriLia.NsModules.Db;
using Newtonsoft.Json;

namespace MiriLia.NsModules.Options;

public record NotificationEntry(string Message, DateTime Time, NotificationType Type);

/// <summary>Notifications to the user, kept in notifications.json beside the settings file.</summary>
public static class Notifications
{
    public static string NotificationsFile => Path.Combine(Path.GetDirectoryName(Configurator.SettingsFile), "notifications.json");

    public static void AddNotification(NotificationEntry entry)
    {
        // A missing file, or one whose contents deserialize to null, starts from an empty list.
        var entries = File.Exists(NotificationsFile)
            ? JsonConvert.DeserializeObject<List<NotificationEntry>>(File.ReadAllText(NotificationsFile)) ?? new List<NotificationEntry>()
            : new List<NotificationEntry>();
        entries.Add(entry);
        // Makes sure the folder exists so that the first write can succeed.
        Directory.CreateDirectory(Path.GetDirectoryName(NotificationsFile));
        File.WriteAllText(NotificationsFile, JsonConvert.SerializeObject(entries, Formatting.Indented));
    }
}

namespace MiriLia.NsModules.Db;

/// <summary>The kind of a notice shown to the user: an ordinary one, or news of an update.</summary>
public enum NotificationType
{
    Normal,
    Update,
}

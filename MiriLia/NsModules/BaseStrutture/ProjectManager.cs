using MiriLia.NsModules.Db;

namespace MiriLia.NsModules.BaseStrutture;

/// <summary>Storage of an open project.</summary>
public static class ProjectManager
{
    /// <summary>Stores the project and its measurement documents at once.</summary>
    public static void SaveProject(Project project)
    {
        using var session = TimeSerie.OpenSession();
        TimeSerie.SaveProject(project, true, session);
    }
}

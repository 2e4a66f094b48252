using Raven.Client.Documents.Session;

namespace MiriLia.NsModules.Db;

/// <summary>Storage of the projects with their measurement documents.</summary>
public static partial class TimeSerie
{
    private static void StoreDocumenti(Project project, IDocumentSession session)
    {
        project.DataUltimaModifica = DateTime.Now;
        foreach (var document in project.Documenti)
        {
            document.ProjectId = project.Id;
            session.Store(document);
        }
        project.Documents = project.Documenti.Select(d => d.Id).ToList();
    }

    /// <summary>The stored projects of a program, each with its documents.</summary>
    public static List<Project> LoadProjects(Modules module)
    {
        using var session = OpenSession();
        var projects = session.Query<Project>().Where(p => p.Module == module).ToList();
        foreach (var project in projects)
            project.Documenti = project.Documents.Select(id => session.Load<Document>(id)).Where(d => d != null).ToList();
        return projects;
    }
}

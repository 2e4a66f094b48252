using Raven.Client.Documents;
using Raven.Client.Documents.Session;

namespace MiriLia.NsModules.Db;

/// <summary>Storage of the projects and their measurement documents in the database folder of the settings.</summary>
public static partial class TimeSerie
{
    public static IDocumentSession OpenSession() =>
        new DocumentStore { Urls = new[] { Configurator.Instance.MainSettings2.DatabaseFolder } }.Initialize().OpenSession();

    /// <summary>
    /// Stores the project, marked as modified now; with its documents, each document is stored
    /// as well and the project lists their ids. Nothing is written before SaveChanges.
    /// </summary>
    public static void SaveProject(Project project, bool conDocumenti, IDocumentSession session)
    {
        project.DataUltimaModifica = DateTime.Now;
        session.Store(project);
        if (conDocumenti)
        {
            foreach (var document in project.Documenti)
            {
                document.ProjectId = project.Id;
                session.Store(document);
            }
            project.Documents = project.Documenti.Select(d => d.Id).ToList();
        }
    }

    public static void SaveChanges(IDocumentSession session) => session.SaveChanges();

    public static void CloseSession(IDocumentSession session) => session.Dispose();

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

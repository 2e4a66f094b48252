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

    /// <summary>
    /// Points every measurement, in its document and where the building holds a copy of it, at
    /// the document it came in.
    /// </summary>
    private static void CollegaDocumenti(Project project)
    {
        var documenti = new Dictionary<string, Document>();
        foreach (var document in project.Documenti)
            foreach (var md in document.Misure.Where(m => m.Id != null))
                documenti.TryAdd(md.Id, document);
        var apartments = project.Building?.Apartments ?? new();
        var misure = project.Documenti.SelectMany(d => d.Misure)
            .Concat(NsIsolation.Building.GetAllPartitions(apartments).SelectMany(p => p.GetMeasures()))
            .Concat(NsIsolation.Building.GetAllEquipments(apartments).SelectMany(e => e.GetMeasures()));
        foreach (var md in misure)
            md.Document = md.Id == null ? null : documenti.GetValueOrDefault(md.Id);
    }

    /// <summary>The stored projects of a program, each with its documents.</summary>
    public static List<Project> LoadProjects(Modules module)
    {
        using var session = OpenSession();
        var projects = session.Query<Project>().Where(p => p.Module == module).ToList();
        foreach (var project in projects)
        {
            project.Documenti = project.Documents.Select(id => session.Load<Document>(id)).Where(d => d != null).ToList();
            CollegaDocumenti(project);
        }
        return projects;
    }
}

namespace MiriLia.NsModules.Db;

public static partial class TimeSerie
{
    /// <summary>
    /// Stores a new project: made from a parent project (ParentProject) it starts with the parent's
    /// settings, sources and measurement documents, otherwise with the first standard of the settings as its
    /// reference; each session becomes one more document.
    /// </summary>
    public static Project CreaProgetto(Project project, IEnumerable<Dl5> sessioni)
    {
        var parent = project.ParentProject == null ? null : LoadProjects(project.Module).FirstOrDefault(p => p.Id == project.ParentProject);
        project.Config ??= parent?.Config ?? new ProjectConfig { NormativaDiRiferimentoName = Configurator.Instance.MainSettings2.Normative.FirstOrDefault()?.Name };
        if (parent != null)
        {
            project.Sorgenti = parent.Sorgenti;
            project.Documenti.AddRange(parent.Documenti);
        }
        using (var session = OpenSession())
            SaveProject(project, true, session);
        foreach (var dl5 in sessioni)
        {
            project.Documenti.Add(LoadDl5(project.Id, dl5.name, dl5));
            // The session's audio recordings become the project's audio source.
            if (SalvaAudio(project.Id, dl5) is { } audio)
                project.Sorgenti.Add(audio);
        }
        using (var session = OpenSession())
            SaveProject(project, true, session);
        return project;
    }
}

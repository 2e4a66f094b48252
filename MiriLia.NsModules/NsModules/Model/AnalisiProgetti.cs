using System.Collections.Generic;
using System.Linq;
using MiriLia.NsModules.Db;

namespace MiriLia.NsModules.Model
{
    /// <summary>The projects of the programs, as Analisi gives them.</summary>
    public static class AnalisiProgetti
    {
        extension(Analisi)
        {
            /// <summary>
            /// The stored projects of a program, each linked to the project it was made from; none
            /// when the licence does not enable the program (isEnabled false).
            /// </summary>
            public static List<NsProject> LoadProjects(bool isEnabled, Db.Modules modules = Db.Modules.NS3)
            {
                if (!isEnabled)
                    return new List<NsProject>();
                var stored = TimeSerie.LoadProjects(modules);
                var projects = stored.Select(p => new NsProject(p)).ToList();
                for (int i = 0; i < stored.Count; i++)
                    projects[i].ParentProject = projects.FirstOrDefault(p => p.Id == stored[i].ParentProject);
                return projects;
            }
        }
    }
}

namespace MiriLia.NsModules.Db;

/// <summary>The program a project belongs to; the isolation program's building projects are its projects.</summary>
public enum Modules
{
    NS3,
    SIS,
    NsIsolation,
    NsBuilding = NsIsolation,
}

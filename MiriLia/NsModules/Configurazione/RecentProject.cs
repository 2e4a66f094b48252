using MiriLia.NsModules.Db;

namespace MiriLia.NsModules.Configurazione;

/// <summary>A project opened lately, as the settings list it; two entries are equal when they name the same project.</summary>
public class RecentProject
{
    public string Id { get; set; }
    public string Name { get; set; }
    public Modules Module { get; set; }

    public override bool Equals(object obj) => obj is RecentProject other && other.Id == Id;

    public override int GetHashCode() => Id?.GetHashCode() ?? 0;
}

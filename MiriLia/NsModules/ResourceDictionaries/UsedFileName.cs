namespace MiriLia.NsModules.ResourceDictionaries;

/// <summary>A file last used for some kind of save or load: its folder and its name.</summary>
public class UsedFileName
{
    public UsedFileName() { }

    public UsedFileName(string fullPath) : this(Path.GetDirectoryName(fullPath), Path.GetFileName(fullPath)) { }

    public UsedFileName(string dir, string name)
    {
        Dir = dir;
        Name = name;
    }

    public string Dir { get; set; }
    public string Name { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    public string FullPath => Path.Combine(Dir ?? string.Empty, Name ?? string.Empty);
}

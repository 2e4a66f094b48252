namespace Mirilia.RavenDb;

/// <summary>The version of the shared library that the programs run on.</summary>
public static class ProjectInfo
{
    public static string Version => typeof(ProjectInfo).Assembly.GetName().Version?.ToString() ?? string.Empty;
}

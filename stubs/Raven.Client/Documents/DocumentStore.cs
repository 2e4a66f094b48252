// Stand-in for RavenDB's Raven.Client.Documents.IDocumentStore/DocumentStore: no server, the database is a folder.
// The folder is Urls[0] (a plain path or a file:// URI) joined with Database, both set by the caller.
using Raven.Client.Documents.Commands;
using Raven.Client.Documents.Session;

namespace Raven.Client.Documents;

public interface IDocumentStore
{
    string[] Urls { get; }
    string Database { get; set; }
    IDocumentStore Initialize();
    IDocumentSession OpenSession();
}

public class DocumentStore : IDocumentStore
{
    public string[] Urls { get; set; }
    public string Database { get; set; }

    public IDocumentStore Initialize()
    {
        if (Urls == null || Urls.Length == 0)
            throw new InvalidOperationException("DocumentStore.Urls must name the folder that holds the databases");
        return this;
    }

    public IDocumentSession OpenSession()
    {
        var root = Urls[0];
        if (Uri.TryCreate(root, UriKind.Absolute, out var uri) && uri.IsFile)
            root = uri.LocalPath;
        return new DocumentSession(new DocumentsFolder(Path.Combine(root, Database ?? "")));
    }
}

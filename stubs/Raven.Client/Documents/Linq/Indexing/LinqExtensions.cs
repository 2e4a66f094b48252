// Stand-in for RavenDB's Raven.Client.Documents.Linq.Indexing namespace: 002 imports it and calls nothing from it,
// so it holds no members.
namespace Raven.Client.Documents.Linq.Indexing;

public static class LinqExtensions
{
}

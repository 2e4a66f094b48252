// Stand-in for RavenDB's Raven.Client.Documents.BulkInsert namespace: 002 imports it and calls nothing from it,
// so it holds no members.
namespace Raven.Client.Documents.BulkInsert;

internal static class NamespaceMarker
{
}

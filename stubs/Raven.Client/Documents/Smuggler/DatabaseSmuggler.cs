// Stand-in for RavenDB's Raven.Client.Documents.Smuggler namespace: 002 imports it and calls nothing from it,
// so it holds no members.
namespace Raven.Client.Documents.Smuggler;

public class DatabaseSmuggler
{
}

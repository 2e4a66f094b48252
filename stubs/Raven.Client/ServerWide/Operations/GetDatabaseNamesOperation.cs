// Stand-in for RavenDB's Raven.Client.ServerWide.Operations namespace: 002 imports it and calls nothing from it,
// so it holds no members.
namespace Raven.Client.ServerWide.Operations;

public class GetDatabaseNamesOperation
{
}

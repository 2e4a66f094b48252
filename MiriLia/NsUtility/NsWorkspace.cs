using MiriLia.NsModules.Model.GraphQLCodeGen.Types;

namespace MiriLia.NsUtility
{
    /// <summary>A workspace of the cloud as the download lists show it.</summary>
    public class NsWorkspace
    {
        public NsWorkspace(Workspace workspace)
        {
            Internal = workspace;
        }

        public Workspace Internal { get; }

        public string Id => Internal?.id;

        public string Name => Internal?.name;

        public DateTime createdAt => Internal.createdAt;

        public DateTime updatedAt => Internal.updatedAt;
    }
}

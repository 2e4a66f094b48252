using System.Collections.Generic;
using MiriLia.NsModules.Model.GraphQLCodeGen.Types;

namespace MiriLia.NsModules.Model.GraphQLCodeGen
{
    /// <summary>Root of the cloud service's GraphQL answers: { viewer { … } }.</summary>
    public class Query
    {
        public Viewer viewer { get; set; }
    }
}

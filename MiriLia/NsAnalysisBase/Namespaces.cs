// Namespaces that AnalysisEquipment (part 001) imports; it uses none of their types.
namespace MiriLia.NsAnalysisBase.Interfaces { }
namespace MiriLia.NsAnalysisBase.Types { }
namespace MiriLia.NsAnalysisBase.Query { }
namespace MiriLia.NsAnalysisBase.Index { }
namespace MiriLia.NsAnalysisBase.Utility { }
namespace MiriLia.NsAnalysisBase.FilterConditions { }

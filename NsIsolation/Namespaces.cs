// Namespaces that part-009 files import and use no type of (the report view models, the standards editor).
namespace MiriLia.NsUtility.Extensions { }
namespace MiriLia.NsUtility.Constants { }
namespace MiriLia.NsModules.Logging { }
namespace MiriLia.NsModules.DataEngine { }
namespace MiriLia.NsAnalysisBase.Db { }
namespace MiriLia.NsModules.NsIsolation.Support { }
namespace MiriLia.NsAnalysisBase.Misure { }
namespace MiriLia.NsModules.ResourceDictionaries.Model { }

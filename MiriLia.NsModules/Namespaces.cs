// Namespaces that part-008 files import and use no type of (a namespace with no types of MiriLia is not seen from here).
namespace MiriLia.NsUtility.Extensions { }
namespace MiriLia.NsModules.Misurazioni { }

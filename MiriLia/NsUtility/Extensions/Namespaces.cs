// Namespaces that callers import (NsUtility.Extensions: 6 files of 008/009; NsModules.Extensions: NsLden);
// the extension methods they call live in MiriLia.NsUtility and System.Collections.Generic.
namespace MiriLia.NsUtility.Extensions { }
namespace MiriLia.NsModules.Extensions { }

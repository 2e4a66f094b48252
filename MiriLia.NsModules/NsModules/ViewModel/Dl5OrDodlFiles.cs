/*
 * Holds a set of chosen file paths and, separately, one last file; both start empty.
 */
using System.Collections.Generic;

namespace MiriLia.NsModules.ViewModel
{
  public class Dl5OrDodlFiles
  {
    public string LastFile { get; set; } = string.Empty;
    public List<string> Files { get; set; } = new List<string>();
  }
}

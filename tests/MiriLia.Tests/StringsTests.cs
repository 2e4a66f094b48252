using System.Xml.Linq;
using MiriLia.NsModules;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>
/// The string dictionary that ResourceDictionaries.Utility.LoadString reads holds the keys the code
/// asks for by enum description (the reverberation's maximum-dynamic algorithms of ReverbTimePlotVM).
/// </summary>
public class StringsTests
{
    [Fact]
    public void The_dictionary_holds_the_keys_named_by_enum_descriptions()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "MiriLia.NsModules")))
            dir = dir.Parent;
        var chiavi = XDocument.Load(Path.Combine(dir.FullName, "MiriLia.NsModules/NsModules/ResourceDictionaries/Strings.xaml"))
            .Root.Elements().Select(e => (string)e.Attribute(XName.Get("Key", "http://schemas.microsoft.com/winfx/2006/xaml"))).ToHashSet();

        Assert.All(Enum.GetValues<AlgoritmoIdentificazioneDinamicaMassima>(), a => Assert.Contains(a.ToDescription(), chiavi));
    }
}

// Stand-in for FastReport's FastReport.Report, Dictionary, ConnectionCollection, DataConnectionBase: a report read from
// its XML file; its data connections are the elements that carry a ConnectionString, its content the Text attributes.
// A plain stand-in of a report engine: Prepare lays out nothing, an export writes the texts in file order.
using System.Xml.Linq;
using FastReport.Export;

namespace FastReport;

public class Report
{
    XDocument _file;

    public Dictionary Dictionary { get; } = new();

    internal List<string> Texts { get; } = new();

    public static Report FromFile(string fileName)
    {
        var report = new Report { _file = XDocument.Load(fileName) };
        foreach (var element in report._file.Descendants().Where(e => e.Attribute("ConnectionString") != null))
            report.Dictionary.Connections.Add(new DataConnectionBase { ConnectionString = (string)element.Attribute("ConnectionString") });
        return report;
    }

    public bool Prepare()
    {
        Texts.Clear();
        Texts.AddRange(_file.Descendants().Select(e => (string)e.Attribute("Text")).Where(t => t != null));
        return true;
    }

    public void Export(ExportBase export, string fileName) => export.Export(this, fileName);
}

public class Dictionary
{
    public ConnectionCollection Connections { get; } = new();
}

public class ConnectionCollection : List<DataConnectionBase>
{
}

public class DataConnectionBase
{
    public string ConnectionString { get; set; }
}

namespace MiriLia.NsModules.Db;

/// <summary>The bytes of a file a session brought (a reverberation table, a recording…), kept apart from its document.</summary>
public class AllegatoDocumento
{
    public string Id { get; set; }
    public byte[] Contenuto { get; set; }
}

public static partial class TimeSerie
{
    private static string IdAllegato(string projectId, string fileName) => $"AllegatoDocumento/{projectId}/{fileName}";

    /// <summary>
    /// Keeps the session's attachments on the document (name, type, metadata) and their bytes
    /// apart, under the project, for GetAttachment to read them back.
    /// </summary>
    public static void SalvaAllegati(Raven.Client.Documents.Session.IDocumentSession session, Document document, IEnumerable<SoundSessionAttachment> allegati)
    {
        foreach (var allegato in allegati ?? [])
        {
            document.Attachments.Add(new SoundSessionAttachment { Name = allegato.Name, FileName = allegato.FileName, Type = allegato.Type, Metadata = allegato.Metadata });
            session.Store(new AllegatoDocumento { Contenuto = allegato.Attachment ?? [] }, IdAllegato(document.ProjectId, allegato.FileName));
        }
    }

    /// <summary>The bytes of the attachment fileName of the project (null when it was never stored).</summary>
    public static byte[] GetAttachment(string projectId, string fileName)
    {
        using var session = OpenSession();
        return session.Load<AllegatoDocumento>(IdAllegato(projectId, fileName))?.Contenuto;
    }
}

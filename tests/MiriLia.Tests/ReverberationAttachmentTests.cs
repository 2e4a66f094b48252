/*
 * Stores a session holding one reverberation attachment in a fresh database folder, then opens a
 * session and checks that the stored document lists that single attachment with its type and first
 * source position, and that its bytes come back unchanged by file name under the project.
 */
using System.Text;
using MiriLia.NsModules;
using MiriLia.NsModules.Db;

namespace MiriLia.Tests;

/// <summary>
/// The reverberation table an instrument attaches to its session: stored with the session's
/// document and read back, as ReverbTableVM.GetAttachmentReverberation does, from another session.
/// </summary>
[Collection("TimeSerie.DatabaseFolder")]
public class ReverberationAttachmentTests
{
    [Fact]
    public void Attachment_of_a_session_is_read_back_from_its_document()
    {
        // A new folder under the temp path for each run keeps earlier documents out, and the
        // shared collection keeps tests that set this static from running at the same time.
        TimeSerie.DatabaseFolder = Path.Combine(Path.GetTempPath(), "MiriLiaTests", Guid.NewGuid().ToString());
        var testo = Encoding.UTF8.GetBytes("{\"band_order\":3}\n1;2;3");
        var dl5 = new Dl5 { id = "sess-rev", minTimestamp = new DateTime(2026, 1, 1, 10, 0, 0) };
        dl5.Attachments.Add(new SoundSessionAttachment
        {
            Name = "rev", FileName = "rev.txt", Type = "REVERBERATION", Attachment = testo,
            Metadata = new SoundSessionAttachmentMetadata { SourcePosition = ["S1"] }
        });

        var id = TimeSerie.LoadDl5("progetto-rev", "Camera", dl5).Id;

        using var session = TimeSerie.OpenSession();
        var allegato = Assert.Single(session.Load<Document>(id).Attachments);
        Assert.Equal(("REVERBERATION", "S1"), (allegato.Type, allegato.Metadata.SourcePosition[0]));
        Assert.Equal(testo, TimeSerie.GetAttachment("progetto-rev", allegato.FileName));
    }
}

namespace MiriLia.NsModules.Db;

public static partial class TimeSerie
{
    /// <summary>
    /// Stores a session (downloaded or read from a file) as a measurement document of the project:
    /// its octave, third-octave and single measures as the document's measures, and one time series
    /// per measure, named by its id, holding its values (band levels, or the single level).
    /// </summary>
    public static Document LoadDl5(string projectId, string name, Dl5 dl5)
    {
        var document = new Document
        {
            Name = name,
            ProjectId = projectId,
            File = dl5.id,
            RecordTime = dl5.minTimestamp,
            MeasureType = dl5.MeasureType,
            SourcePositionRead = dl5.SourcePosition
        };
        document.Misure.AddRange(dl5.GetOctaveMeasureDocs());
        document.Misure.AddRange(dl5.singleMeasures?.config.Select(c => new MeasureDoc
        {
            Id = c.measureId,
            measureId = c.measureId,
            name = c.label,
            parameter = c.label,
            period = c.period,
            ponderation = c.pond,
            unitOfMeasure = c.unitOfMeasure,
            integration = c.Integrazione(),
            type = c.Tipo(false),
            CloudSessionId = dl5.id,
            CloudWorkspace = dl5.WorkspaceId,
            CloudLabel = c.measureId
        }) ?? []);
        using var session = OpenSession();
        session.Store(document);
        // A measure's id is unique (two sessions have the same measure ids): TimeSerie reads its series by it.
        document.Misure.ForEach(m => m.Id = document.Id + "/" + m.measureId);
        SalvaAllegati(session, document, dl5.Attachments);
        foreach (var measure in document.Misure)
        {
            var th = dl5.GetTimeHistory(measure.measureId);
            var serie = session.TimeSeriesFor(document.Id, measure.measureId);
            for (int i = 0; i < th.Count; i++)
                serie.Append(th.Timestamps[i], th.Values[i]);
        }
        session.SaveChanges();
        return document;
    }
}

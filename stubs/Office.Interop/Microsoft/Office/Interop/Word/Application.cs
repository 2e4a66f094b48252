// Stand-in for Word's Microsoft.Office.Interop.Word.Application and Selection: the host program, holding its documents,
// the active one and the selection in it.
namespace Microsoft.Office.Interop.Word;

public class Application
{
    Selection _selection;

    public Application()
    {
        Documents = new Documents(this);
    }

    public Documents Documents { get; }
    public WdAlertLevel DisplayAlerts { get; set; }
    public Document ActiveDocument { get; private set; }

    public Selection Selection => _selection ?? throw new InvalidOperationException("No document is open");

    internal void Activate(Document document)
    {
        ActiveDocument = document;
        _selection = document == null ? null : new Selection(new Range(document.Main, 0, 0));
    }

    internal void Select(Range range)
    {
        ActiveDocument = range.Story.Document;
        _selection = new Selection(new Range(range.Story, range.Start, range.End));
    }

    public void Quit()
    {
        object save = false;
        Quit(ref save);
    }

    /// <summary>Closes every document (saving those that have a file when SaveChanges is true).</summary>
    public void Quit(ref object SaveChanges, object OriginalFormat = null, object RouteDocument = null)
    {
        foreach (var document in Documents.List.ToList()) document.Close(ref SaveChanges);
    }
}

public class Selection
{
    Range _range;

    internal Selection(Range range)
    {
        _range = range;
    }

    public int Start => _range.Start;
    public int End => _range.End;
    public Information Information => _range.Information;
    public InlineShapes InlineShapes => new(_range);

    void Collapse() => _range.SetSpan(_range.End, _range.End);

    Range MoveTo(Range to)
    {
        _range = to;
        return new Range(to.Story, to.Start, to.End);
    }

    /// <summary>Deletes the selected text, or Count characters after an insertion point; returns the characters deleted.</summary>
    public int Delete(object Unit = null, object Count = null)
    {
        if (_range.End == _range.Start)
            _range.End = _range.Start + (Count as int? ?? 1);
        int deleted = _range.End - _range.Start;
        _range.Text = "";
        return deleted;
    }

    public Range GoToNext(WdGoToItem What) => MoveTo(_range.GoToNext(What));

    public Range GoToPrevious(WdGoToItem What) => MoveTo(_range.GoToPrevious(What));

    public void InsertBreak(object Type = null)
    {
        _range.InsertBreak(Type);
        Collapse();
    }

    /// <summary>Writes "Label N Title" as a paragraph of its own below the selection, N counting the label's captions;
    /// the selection ends up after it.</summary>
    public void InsertCaption(object Label, object Title = null, object TitleAutoText = null, object Position = null, object ExcludeLabel = null)
    {
        var story = _range.Story;
        var captions = story.Document.Captions;
        string label = (string)Label;
        captions[label] = captions.GetValueOrDefault(label) + 1;
        int end = _range.End;
        int at = end == 0 || story.Text[end - 1] == Story.Paragraph ? end : story.NextLine(end);
        string before = at == story.Text.Length && at > 0 && story.Text[at - 1] != Story.Paragraph ? Story.Paragraph.ToString() : "";
        _range.SetSpan(at, at);
        _range.Text = $"{before}{label} {captions[label]}{Title as string}{Story.Paragraph}";
        Collapse();
    }

    public void InsertSymbol(int CharacterNumber, object Font = null, object Unicode = null, object Bias = null)
    {
        _range.Text = char.ConvertFromUtf32(CharacterNumber);
        Collapse();
    }

    /// <summary>Pastes what Excel copied (a table) in place of the selection.</summary>
    public void PasteExcelTable(bool LinkedToExcel, bool WordFormatting, bool RTF)
    {
        _range.Paste();
        Collapse();
    }
}

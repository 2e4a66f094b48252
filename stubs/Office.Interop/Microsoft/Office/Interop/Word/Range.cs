// Stand-in for Word's Microsoft.Office.Interop.Word.Range: a span [Start, End) of a story's text that follows the
// story's edits. Page numbers and vertical positions come from the stand-in's plain layout: pages end at page breaks,
// lines at paragraph marks (see PageSetup).
namespace Microsoft.Office.Interop.Word;

/// <summary>
/// A span of a story's text that the story moves on every edit, handing out find, font, shading,
/// field, table and page helpers that all work on that same story.
/// </summary>
public class Range
{
    Find _find;

    internal Range(Story story, int start, int end)
    {
        Story = story;
        SetSpan(start, end);
        story.Track(this);
    }

    internal Story Story { get; }

    internal void SetSpan(int start, int end)
    {
        Start = start;
        End = end;
    }

    public int Start
    {
        get;
        set => field = Math.Clamp(value, 0, Story.Text.Length);
    }

    public int End
    {
        get;
        set => field = Math.Clamp(value, 0, Story.Text.Length);
    }

    public string Text
    {
        get => Story.Text.ToString(Start, Math.Max(0, End - Start));
        set => Story.Replace(Start, End, (value ?? "").Replace("\r\n", "\r").Replace('\n', '\r'), this);
    }

    public Range FormattedText => new(Story, Start, End);

    public Fields Fields => new(Story, this);

    public Tables Tables => new(Story, this);

    public Characters Characters => new(this);

    public Find Find => _find ??= new Find(this);

    public Font Font => new(this);

    public Shading Shading => new(this);

    public Information Information => new(this);

    public void Copy() => Clipboard.Content = Story.Extract(Start, End);

    public void Paste()
    {
        if (Clipboard.Content != null) Story.Insert(Clipboard.Content, this);
    }

    public void Select() => Story.Document?.Application?.Select(this);

    /// <summary>
    /// In this stub GoTo ignores What, Which, Count and Name and always gives an empty range at the
    /// story's start, unlike Word, which moves to the item they name.
    /// </summary>
    public Range GoTo(object What = null, object Which = null, object Count = null, object Name = null) => new(Story, 0, 0);

    public Range GoToNext(WdGoToItem What)
    {
        int position = What == WdGoToItem.wdGoToPage ? Story.PageStart(Story.PageOf(Start) + 1) : Story.NextLine(Start);
        return new Range(Story, position, position);
    }

    public Range GoToPrevious(WdGoToItem What)
    {
        int position = Story.PageStart(Story.PageOf(Start) - 1);
        return new Range(Story, position, position);
    }

    /// <summary>
    /// The Type argument is ignored and a page break is always written, unlike Word, which inserts
    /// the kind of break named.
    /// </summary>
    public void InsertBreak(object Type = null) => Text = Story.PageBreak.ToString();
}

/// <summary>Range.Information[...]: page number of the end, vertical position of the start (points from the page top).</summary>
public class Information
{
    readonly Range _range;

    internal Information(Range range)
    {
        _range = range;
    }

    public dynamic this[WdInformation Type]
    {
        get
        {
            var story = _range.Story;
            var setup = story.Document?.Sections[1].PageSetup ?? new PageSetup();
            // Only these two WdInformation values are served in this stub; any other throws,
            // unlike Word, which answers the other values.
            return Type switch
            {
                WdInformation.wdActiveEndPageNumber => (object)(story.PageOf(_range.End) + 1),
                WdInformation.wdVerticalPositionRelativeToPage => setup.TopMargin + setup.LineHeight * story.LineOnPage(_range.Start),
                _ => throw new ArgumentOutOfRangeException(nameof(Type))
            };
        }
    }
}

public class Characters
{
    readonly Range _range;

    internal Characters(Range range)
    {
        _range = range;
    }

    public int Count => _range.End - _range.Start;

    public Range this[int Index]
    {
        get
        {
            if (Index < 1 || Index > Count) throw new ArgumentOutOfRangeException(nameof(Index));
            int position = _range.Start + Index - 1;
            return new Range(_range.Story, position, position + 1);
        }
    }
}

/// <summary>Forward search of plain text; a found text becomes the range. A range that is the last match searches on after it.</summary>
public class Find
{
    readonly Range _range;
    (int Start, int End)? _lastMatch;

    internal Find(Range range)
    {
        _range = range;
    }

    public string Text { get; set; }
    public bool Forward { get; set; } = true;
    public WdFindWrap Wrap { get; set; }

    public void ClearFormatting()
    {
    }

    /// <summary>
    /// This stub reads only FindText (or Text) and searches forward, ordinal and case-sensitive,
    /// ignoring the match options, Wrap and Replace, so nothing is ever replaced, unlike Word,
    /// which honours them.
    /// </summary>
    public bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null, object MatchWildcards = null,
        object MatchSoundsLike = null, object MatchAllWordForms = null, object Forward = null, object Wrap = null, object Format = null,
        object ReplaceWith = null, object Replace = null, object MatchKashida = null, object MatchDiacritics = null,
        object MatchAlefHamza = null, object MatchControl = null)
    {
        string what = FindText as string ?? Text;
        if (string.IsNullOrEmpty(what)) return false;
        var story = _range.Story;
        bool scoped = _range.Start < _range.End && _lastMatch != (_range.Start, _range.End);
        int from = _lastMatch == (_range.Start, _range.End) ? _range.End : _range.Start;
        int to = scoped ? _range.End : story.Text.Length;
        int found = story.Text.ToString(from, to - from).IndexOf(what, StringComparison.Ordinal);
        if (found < 0) return false;
        _range.SetSpan(from + found, from + found + what.Length);
        _lastMatch = (_range.Start, _range.End);
        return true;
    }
}

/// <summary>Character formatting of a range, kept as format spans of the story.</summary>
public class Font
{
    readonly Range _range;

    internal Font(Range range)
    {
        _range = range;
    }

    public WdColor Color
    {
        get => (WdColor)(FormatSpan.Latest(_range, "color") ?? WdColor.wdColorAutomatic);
        set => FormatSpan.Set(_range, "color", value);
    }

    public int Subscript
    {
        get => (int)(FormatSpan.Latest(_range, "subscript") ?? 0);
        set => FormatSpan.Set(_range, "subscript", value);
    }
}

public class Shading
{
    readonly Range _range;

    internal Shading(Range range)
    {
        _range = range;
    }

    public WdColor BackgroundPatternColor
    {
        get => (WdColor)(FormatSpan.Latest(_range, "shading") ?? WdColor.wdColorAutomatic);
        set => FormatSpan.Set(_range, "shading", value);
    }
}

internal class FormatSpan
{
    internal FormatSpan(Range range, string property, object value)
    {
        Range = range;
        Property = property;
        Value = value;
    }

    internal Range Range { get; }
    internal string Property { get; }
    internal object Value { get; }

    internal static void Set(Range range, string property, object value) =>
        range.Story.Formats.Add(new FormatSpan(new Range(range.Story, range.Start, range.End), property, value));

    internal static object Latest(Range range, string property) =>
        range.Story.Formats.LastOrDefault(f => f.Property == property && f.Range.Start <= range.Start && range.End <= f.Range.End)?.Value;
}

/// <summary>
/// The stand-in's clipboard, shared by its Word and Excel (Range.Copy, Excel's Range.Copy; Paste, PasteExcelTable). On
/// Windows, when something else has been put on the system clipboard since (the report code's images), Paste puts a
/// picture, as Word pastes what the system clipboard holds.
/// </summary>
internal static class Clipboard
{
    static Story _content;
    static uint _sequence;

    internal static Story Content
    {
        get => OperatingSystem.IsWindows() && GetClipboardSequenceNumber() != _sequence ? Picture() : _content;
        set
        {
            _content = value;
            if (OperatingSystem.IsWindows()) _sequence = GetClipboardSequenceNumber();
        }
    }

    static Story Picture()
    {
        var clip = new Story(null);
        clip.Text.Append(Story.InlineObject);
        clip.Objects.Add(new InlineShape(new Range(clip, 0, 1), "Picture", null));
        return clip;
    }

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    static extern uint GetClipboardSequenceNumber();
}

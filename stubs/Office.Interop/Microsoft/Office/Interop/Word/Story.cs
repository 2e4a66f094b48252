// Stand-in for Word's text stories (the main text of a document, the text of a text box, a field code, the clipboard):
// the text and the items anchored in it. Every Range made on a story follows its edits, as Word's ranges do.
using System.Text;

namespace Microsoft.Office.Interop.Word;

internal sealed class Story
{
    // Characters with a meaning in the text, as in Word: paragraph, page break, end of table cell, inline object.
    internal const char Paragraph = '\r', PageBreak = '\f', CellEnd = '\a', InlineObject = '\u0001';

    readonly List<WeakReference<Range>> _ranges = new();

    internal Story(Document document)
    {
        Document = document;
    }

    internal Document Document { get; }
    internal StringBuilder Text { get; } = new();
    internal List<Field> Fields { get; } = new();
    internal List<Bookmark> Bookmarks { get; } = new();
    internal List<Table> Tables { get; } = new();
    internal List<FormatSpan> Formats { get; } = new();
    internal List<InlineShape> Objects { get; } = new();

    internal void Track(Range range) => _ranges.Add(new WeakReference<Range>(range));

    /// <summary>An item whose span lies inside the replaced text goes with it; the replaced range itself stays.</summary>
    static bool Inside(Range item, int start, int end) =>
        end > start && start <= item.Start && item.End <= end && (item.Start > start || item.End < end) &&
        !(item.Start == item.End && (item.Start == start || item.Start == end));

    /// <summary>Replaces [start, end) with text; edited (may be null) becomes the new text, other ranges move.
    /// With pushAll, every range at an insertion point goes after the inserted text.</summary>
    internal void Replace(int start, int end, string text, Range edited, bool pushAll = false)
    {
        start = Math.Clamp(start, 0, Text.Length);
        end = Math.Clamp(end, start, Text.Length);
        Fields.RemoveAll(f => Inside(f.Result, start, end));
        Bookmarks.RemoveAll(b => Inside(b.Range, start, end));
        Formats.RemoveAll(f => Inside(f.Range, start, end));
        Objects.RemoveAll(o => Inside(o.Range, start, end));
        Tables.RemoveAll(t => end > start && start <= t.Start && t.End <= end);

        Text.Remove(start, end - start).Insert(start, text);
        int delta = text.Length - (end - start);
        int Move(int p) => p <= start ? p : p >= end ? p + delta : start + text.Length;
        _ranges.RemoveAll(w => !w.TryGetTarget(out _));
        foreach (var w in _ranges)
        {
            if (!w.TryGetTarget(out var r) || r == edited) continue;
            // Text inserted where a non-empty range starts goes before it; collapsed ranges there stay before the text.
            bool pushed = start == end && r.Start == start && (r.End > start || pushAll);
            if (pushed) r.SetSpan(r.Start + delta, r.End + delta);
            else r.SetSpan(Move(r.Start), Move(r.End));
        }
        edited?.SetSpan(start, start + text.Length);
    }

    /// <summary>A detached copy of [start, end) with the items wholly inside it (bookmarks stay unique, so they are not copied).</summary>
    internal Story Extract(int start, int end)
    {
        var clip = new Story(null);
        clip.Text.Append(Text.ToString(start, end - start));
        bool Within(Range r) => start <= r.Start && r.End <= end;
        Range Shift(Story to, Range r) => new Range(to, r.Start - start, r.End - start);
        foreach (var f in Fields.Where(f => Within(f.Result)))
            clip.Fields.Add(new Field(Shift(clip, f.Result), f.Code.Text));
        foreach (var f in Formats.Where(f => Within(f.Range)))
            clip.Formats.Add(new FormatSpan(Shift(clip, f.Range), f.Property, f.Value));
        foreach (var o in Objects.Where(o => Within(o.Range)))
            clip.Objects.Add(new InlineShape(Shift(clip, o.Range), o.ClassType, o.FileName, o.Content));
        foreach (var t in Tables.Where(t => start <= t.Start && t.End <= end))
            clip.Tables.Add(new Table(t.Rows_.Select(row => row.Select(cell => Shift(clip, cell)).ToList()).ToList()));
        return clip;
    }

    /// <summary>Puts a copy of clip in place of range; range becomes the inserted content.</summary>
    internal void Insert(Story clip, Range range)
    {
        Replace(range.Start, range.End, clip.Text.ToString(), range);
        int at = range.Start;
        Range Shift(Range r) => new Range(this, r.Start + at, r.End + at);
        foreach (var f in clip.Fields) Fields.Add(new Field(Shift(f.Result), f.Code.Text));
        foreach (var f in clip.Formats) Formats.Add(new FormatSpan(Shift(f.Range), f.Property, f.Value));
        foreach (var o in clip.Objects) Objects.Add(new InlineShape(Shift(o.Range), o.ClassType, o.FileName, o.Content));
        foreach (var t in clip.Tables) Tables.Add(new Table(t.Rows_.Select(row => row.Select(Shift).ToList()).ToList()));
    }

    /// <summary>Start of the line after position (lines end at paragraphs, page breaks and cell ends), or the story's end.</summary>
    internal int NextLine(int position)
    {
        for (int i = position; i < Text.Length; i++)
            if (Text[i] is Paragraph or PageBreak or CellEnd or '\v') return i + 1;
        return Text.Length;
    }

    /// <summary>0-based page of position: page breaks before it.</summary>
    internal int PageOf(int position)
    {
        int page = 0;
        for (int i = 0; i < Math.Min(position, Text.Length); i++)
            if (Text[i] == PageBreak) page++;
        return page;
    }

    /// <summary>Start of the 0-based page, or the story's end when there is no such page.</summary>
    internal int PageStart(int page)
    {
        if (page <= 0) return 0;
        for (int i = 0; i < Text.Length; i++)
            if (Text[i] == PageBreak && --page == 0) return i + 1;
        return Text.Length;
    }

    /// <summary>Lines between the start of position's page and position.</summary>
    internal int LineOnPage(int position)
    {
        int lines = 0;
        for (int i = PageStart(PageOf(position)); i < Math.Min(position, Text.Length); i++)
            if (Text[i] is Paragraph or CellEnd or '\v') lines++;
        return lines;
    }
}

// Stand-in for Word's Bookmark and Bookmarks: named ranges of the text.
using System.Collections;

namespace Microsoft.Office.Interop.Word;

public class Bookmark
{
    internal Bookmark(string name, Range range)
    {
        Name = name;
        Range = range;
    }

    public string Name { get; }
    public Range Range { get; }
    public int Start => Range.Start;
    public int End => Range.End;

    public void Delete() => Range.Story.Bookmarks.Remove(this);
}

public class Bookmarks : IEnumerable<Bookmark>
{
    readonly Story _story;

    internal Bookmarks(Story story)
    {
        _story = story;
    }

    List<Bookmark> List() => _story.Bookmarks.OrderBy(b => b.Start).ToList();

    public int Count => _story.Bookmarks.Count;

    public bool Exists(string Name) => _story.Bookmarks.Any(b => string.Equals(b.Name, Name, StringComparison.OrdinalIgnoreCase));

    /// <summary>By name, or by 1-based position in the text.</summary>
    public Bookmark this[object Index] => Index is int i
        ? List()[i - 1]
        : _story.Bookmarks.FirstOrDefault(b => string.Equals(b.Name, (string)Index, StringComparison.OrdinalIgnoreCase))
          ?? throw new ArgumentException($"No bookmark named {Index}");

    /// <summary>Marks Range (or the start of the text) with Name; an existing bookmark of that name moves there.</summary>
    public Bookmark Add(string Name, object Range = null)
    {
        var at = Range as Range ?? new Range(_story, 0, 0);
        _story.Bookmarks.RemoveAll(b => string.Equals(b.Name, Name, StringComparison.OrdinalIgnoreCase));
        var bookmark = new Bookmark(Name, new Range(_story, at.Start, at.End));
        _story.Bookmarks.Add(bookmark);
        return bookmark;
    }

    public IEnumerator<Bookmark> GetEnumerator() => List().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

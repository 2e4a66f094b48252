// Stand-in for Word's Microsoft.Office.Interop.Word.Document (and Window, Panes, Pane, Pages, Page, Sections, Section,
// PageSetup). Word is a host program: the stand-in keeps a document in memory and reads and writes it in its own plain
// text form, described here. Documents.Open/Add(template) read it; SaveAs2 writes it, whatever format is asked for
// (PDF included), so a filled report can be read back.
//
// THE STAND-IN'S DOCUMENT FILE (UTF-8 text). Everything outside {{...}} tags is the document's text; a line break is a
// paragraph mark. Tags:
//   {{field CODE}}RESULT{{/field}}          a field: CODE is its code as Word shows it (e.g. " DOCVARIABLE Nome \* MERGEFORMAT "
//                                           or " KEYWORDS [[NomeCampo]] "), RESULT the text it shows (may be empty).
//   {{bookmark NAME}}TEXT{{/bookmark NAME}} a bookmark over TEXT (TEXT may be empty: {{bookmark NAME}}{{/bookmark NAME}}).
//   {{table}}                               a table: each cell's text ends with {{/cell}}, each row ends with {{/row}},
//     A{{/cell}}B{{/cell}}{{/row}}           the table ends with {{/table}}. One line break after {{table}} and after
//     C{{/cell}}D{{/cell}}{{/row}}           each {{/row}} is layout only. Cells may hold fields.
//   {{/table}}
//   {{page}}                                a page break.
//   {{shape LEFT TOP WIDTH HEIGHT}}TEXT{{/shape}}  a text box (points, invariant culture) with its own text and fields;
//                                           where it stands in the file does not matter (SaveAs2 writes them at the end).
//   {{object CLASS|FILE}}                   an embedded object (Selection.InlineShapes.AddOLEObject), or a pasted image
//                                           ({{object Picture|}}); followed by CONTENT{{/object}} when it embeds the
//                                           text of its file.
//   {{format color=wdColorRed}}TEXT{{/format color=wdColorRed}}  formatting written by the code: color, shading (WdColor
//                                           names) and subscript (1).
// Items nest as they do in the document; a tag the stand-in does not know stays text. The text itself may not hold "{{".
using System.Globalization;
using System.Text;

namespace Microsoft.Office.Interop.Word;

public class Document
{
    internal Document(Application application)
    {
        Application = application;
        Main = new Story(this);
        ActiveWindow = new Window(this);
    }

    internal Application Application { get; }
    internal Story Main { get; }
    internal List<Shape> ShapeList { get; } = new();
    internal Dictionary<string, int> Captions { get; } = new();
    internal string FullName { get; set; }

    public Range Content => new(Main, 0, Main.Text.Length);
    public Fields Fields => new(Main, null);
    public Tables Tables => new(Main, null);
    public Bookmarks Bookmarks => new(Main);
    public Shapes Shapes => new(this);
    public Sections Sections { get; } = new();
    public Window ActiveWindow { get; }

    public Range Range(object Start = null, object End = null) =>
        new(Main, Start as int? ?? 0, End as int? ?? Main.Text.Length);

    /// <summary>Writes the document in the stand-in's plain form, whatever FileFormat asks for.</summary>
    public void SaveAs2(object FileName = null, object FileFormat = null)
    {
        FullName = FileName as string ?? FullName;
        File.WriteAllText(FullName, Write());
    }

    public void Close(ref object SaveChanges, object OriginalFormat = null, object RouteDocument = null)
    {
        if (SaveChanges is true && FullName != null) SaveAs2();
        Application.Documents.Remove(this);
    }

    #region plain form

    internal void Read(string text) => Read(text, Main);

    void Read(string text, Story story)
    {
        var open = new List<(string Tag, int Start)>();
        List<List<Range>> rows = null;
        List<Range> row = null;
        int cellStart = 0;
        var s = story.Text;
        int i = 0;

        (string Tag, int Start) Pop(string tag)
        {
            int k = open.FindLastIndex(o => o.Tag == tag || o.Tag.StartsWith(tag + " "));
            var item = open[k];
            open.RemoveAt(k);
            return item;
        }
        void SkipLineBreak()
        {
            if (i < text.Length && text[i] == '\r') i++;
            if (i < text.Length && text[i] == '\n') i++;
        }

        while (i < text.Length)
        {
            int close = text.AsSpan(i).StartsWith("{{") ? text.IndexOf("}}", i + 2, StringComparison.Ordinal) : -1;
            if (close < 0)
            {
                char c = text[i++];
                if (c == '\r' && i < text.Length && text[i] == '\n') continue;
                s.Append(c == '\n' ? Story.Paragraph : c);
                continue;
            }
            string tag = text.Substring(i + 2, close - i - 2);
            i = close + 2;
            string name = tag.Split(' ')[0], arg = tag.Length > name.Length ? tag[(name.Length + 1)..] : "";
            switch (name)
            {
                case "field" or "bookmark" or "format":
                    open.Add((tag, s.Length));
                    break;
                case "/field":
                    var f = Pop("field");
                    story.Fields.Add(new Field(new Range(story, f.Start, s.Length), f.Tag["field ".Length..]));
                    break;
                case "/bookmark":
                    var b = Pop("bookmark " + arg);
                    story.Bookmarks.Add(new Bookmark(arg, new Range(story, b.Start, s.Length)));
                    break;
                case "/format":
                    var fm = Pop("format " + arg);
                    var kv = arg.Split('=');
                    object value = kv[0] == "subscript" ? int.Parse(kv[1]) : Enum.Parse<WdColor>(kv[1]);
                    story.Formats.Add(new FormatSpan(new Range(story, fm.Start, s.Length), kv[0], value));
                    break;
                case "table":
                    rows = new();
                    row = new();
                    cellStart = s.Length;
                    SkipLineBreak();
                    break;
                case "/cell":
                    row.Add(new Range(story, cellStart, s.Length));
                    s.Append(Story.CellEnd);
                    cellStart = s.Length;
                    break;
                case "/row":
                    s.Append(Story.Paragraph);
                    rows.Add(row);
                    row = new();
                    cellStart = s.Length;
                    SkipLineBreak();
                    break;
                case "/table":
                    story.Tables.Add(new Table(rows));
                    break;
                case "page":
                    s.Append(Story.PageBreak);
                    break;
                case "object":
                    var source = arg.Split('|', 2);
                    s.Append(Story.InlineObject);
                    int next = text.IndexOf("{{", i, StringComparison.Ordinal);
                    string content = next >= 0 && text.AsSpan(next).StartsWith("{{/object}}") ? text[i..next] : null;
                    if (content != null) i = next + "{{/object}}".Length;
                    story.Objects.Add(new InlineShape(new Range(story, s.Length - 1, s.Length), source[0], source.Length > 1 ? source[1] : null, content));
                    break;
                case "shape":
                    int end = text.IndexOf("{{/shape}}", i, StringComparison.Ordinal);
                    var box = arg.Split(' ').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                    var shape = new Shape(this, box[0], box[1], box[2], box[3]);
                    Read(text[i..end], shape.TextFrame.Story);
                    ShapeList.Add(shape);
                    i = end + "{{/shape}}".Length;
                    break;
                default:
                    s.Append("{{").Append(tag).Append("}}");
                    break;
            }
        }
    }

    internal string Write()
    {
        var text = new StringBuilder();
        Write(Main, text);
        foreach (var shape in ShapeList)
        {
            text.Append(FormattableString.Invariant($"{{{{shape {shape.Left} {shape.Top} {shape.Width} {shape.Height}}}}}"));
            Write(shape.TextFrame.Story, text);
            text.Append("{{/shape}}");
        }
        return text.ToString();
    }

    static void Write(Story story, StringBuilder text)
    {
        // (position, 0 close / 1 empty item / 2 open, order among equals, tag)
        var marks = new List<(int At, int Kind, int Order, string Tag)>();
        void Item(Range r, string open, string close)
        {
            if (r.Start == r.End) marks.Add((r.Start, 1, 0, open + close));
            else
            {
                marks.Add((r.Start, 2, -r.End, open));
                marks.Add((r.End, 0, -r.Start, close));
            }
        }
        static string Color(object v) => v is WdColor c ? c.ToString() : v.ToString();
        foreach (var f in story.Fields) Item(f.Result, "{{field " + f.Code.Text + "}}", "{{/field}}");
        foreach (var b in story.Bookmarks) Item(b.Range, "{{bookmark " + b.Name + "}}", "{{/bookmark " + b.Name + "}}");
        foreach (var f in story.Formats)
            Item(f.Range, "{{format " + f.Property + "=" + Color(f.Value) + "}}", "{{/format " + f.Property + "=" + Color(f.Value) + "}}");
        var rowEnds = new HashSet<int>();
        foreach (var t in story.Tables)
        {
            marks.Add((t.Start, 2, -t.End, "{{table}}\n"));
            marks.Add((t.End, 0, -t.Start, "{{/table}}"));
            foreach (var row in t.Rows_) rowEnds.Add(row[^1].End + 1);
        }
        var objects = story.Objects.ToDictionary(o => o.Range.Start);
        var ordered = marks.OrderBy(m => m.At).ThenBy(m => m.Kind).ThenBy(m => m.Order).ToList();
        int next = 0;
        for (int i = 0; i <= story.Text.Length; i++)
        {
            for (; next < ordered.Count && ordered[next].At == i; next++) text.Append(ordered[next].Tag);
            if (i == story.Text.Length) break;
            char ch = story.Text[i];
            text.Append(ch switch
            {
                Story.Paragraph => rowEnds.Contains(i) ? "{{/row}}\n" : "\n",
                Story.CellEnd => "{{/cell}}",
                Story.PageBreak => "{{page}}",
                Story.InlineObject when objects.TryGetValue(i, out var o) => "{{object " + o.ClassType + "|" + o.FileName + "}}" + (o.Content == null ? "" : o.Content + "{{/object}}"),
                _ => ch.ToString()
            });
        }
    }

    #endregion
}

public class Documents
{
    readonly Application _application;
    readonly List<Document> _documents = new();

    internal Documents(Application application)
    {
        _application = application;
    }

    internal IReadOnlyList<Document> List => _documents;

    Document New(string file)
    {
        var document = new Document(_application);
        if (file != null) document.Read(File.ReadAllText(file));
        _documents.Add(document);
        _application.Activate(document);
        return document;
    }

    /// <summary>A new document; with a Template file, its content is the template's.</summary>
    public Document Add(object Template = null, object NewTemplate = null, object DocumentType = null, object Visible = null) =>
        New(Template as string);

    public Document Open(object FileName)
    {
        var document = New((string)FileName);
        document.FullName = (string)FileName;
        return document;
    }

    internal void Remove(Document document)
    {
        _documents.Remove(document);
        if (_application.ActiveDocument == document) _application.Activate(_documents.LastOrDefault());
    }
}

public class Window
{
    internal Window(Document document)
    {
        Panes = new Panes(document);
    }

    public Panes Panes { get; }
}

public class Panes
{
    readonly Document _document;

    internal Panes(Document document)
    {
        _document = document;
    }

    public Pane this[int Index] => Index == 1 ? new Pane(_document) : throw new ArgumentOutOfRangeException(nameof(Index));
}

public class Pane
{
    internal Pane(Document document)
    {
        Pages = new Pages(document);
    }

    public Pages Pages { get; }
}

public class Pages
{
    readonly Document _document;

    internal Pages(Document document)
    {
        _document = document;
    }

    public int Count => _document.Main.PageOf(_document.Main.Text.Length) + 1;

    /// <summary>Index is a page number (an object, as the code hands it over from Information[...]).</summary>
    public Page this[object Index] => Convert.ToInt32(Index) is var page && page >= 1 && page <= Count
        ? new Page(_document.Sections[1].PageSetup)
        : throw new ArgumentOutOfRangeException(nameof(Index));
}

public class Page
{
    internal Page(PageSetup setup)
    {
        Height = setup.PageHeight;
        Width = setup.PageWidth;
    }

    public float Height { get; }
    public float Width { get; }
}

public class Sections
{
    readonly Section _section = new();

    public Section this[int Index] => Index == 1 ? _section : throw new ArgumentOutOfRangeException(nameof(Index));
}

public class Section
{
    public PageSetup PageSetup { get; } = new();
}

/// <summary>The page of the stand-in's plain layout, in points: A4, 2.5 cm margins, 1.25 cm footer, 12 pt text lines.</summary>
public class PageSetup
{
    public float PageHeight { get; set; } = 841.9f;
    public float PageWidth { get; set; } = 595.3f;
    public float TopMargin { get; set; } = 70.9f;
    public float FooterDistance { get; set; } = 35.4f;
    public float LineHeight { get; set; } = 14.4f;
}

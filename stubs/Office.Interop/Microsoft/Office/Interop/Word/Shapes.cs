// Stand-in for Word's Shape, Shapes, TextFrame (text boxes with their own text) and InlineShapes (objects in the text).
using System.Collections;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word;

public class Shape
{
    internal Shape(Document document, float left, float top, float width, float height)
    {
        Left = left;
        Top = top;
        Width = width;
        Height = height;
        TextFrame = new TextFrame(new Story(document));
    }

    public float Left { get; set; }
    public float Top { get; set; }
    public float Width { get; set; }
    public float Height { get; set; }
    public WdRelativeHorizontalPosition RelativeHorizontalPosition { get; set; }
    public WdRelativeVerticalPosition RelativeVerticalPosition { get; set; }
    public TextFrame TextFrame { get; }
}

public class TextFrame
{
    internal TextFrame(Story story)
    {
        Story = story;
    }

    internal Story Story { get; }

    /// <summary>-1 (true) when the box holds text, 0 otherwise.</summary>
    public int HasText => Story.Text.Length > 0 ? -1 : 0;

    public Range TextRange => new(Story, 0, Story.Text.Length);
}

public class Shapes : IEnumerable<Shape>
{
    readonly Document _document;

    internal Shapes(Document document)
    {
        _document = document;
    }

    public int Count => _document.ShapeList.Count;

    public Shape this[object Index] => _document.ShapeList[(int)Index - 1];

    public Shape AddTextbox(MsoTextOrientation Orientation, float Left, float Top, float Width, float Height, object Anchor = null)
    {
        var shape = new Shape(_document, Left, Top, Width, Height);
        _document.ShapeList.Add(shape);
        return shape;
    }

    public IEnumerator<Shape> GetEnumerator() => _document.ShapeList.ToList().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>An embedded object: one object character in the text, with the object's class, source file and the text it embeds.</summary>
public class InlineShape
{
    internal InlineShape(Range range, string classType, string fileName, string content = null)
    {
        Range = range;
        ClassType = classType;
        FileName = fileName;
        Content = content;
    }

    public Range Range { get; }
    internal string ClassType { get; }
    internal string FileName { get; }
    internal string Content { get; }
}

public class InlineShapes
{
    readonly Range _at;

    internal InlineShapes(Range at)
    {
        _at = at;
    }

    /// <summary>Puts the object in place of the range (the selection); the range ends up after it. Unless linked, it embeds the file's text.</summary>
    public InlineShape AddOLEObject(object ClassType = null, object FileName = null, object LinkToFile = null, object DisplayAsIcon = null,
        object IconFileName = null, object IconIndex = null, object IconLabel = null, object Range = null)
    {
        var at = Range as Range ?? _at;
        at.Text = Story.InlineObject.ToString();
        var file = FileName as string;
        var shape = new InlineShape(new Range(at.Story, at.Start, at.End), ClassType as string, file, LinkToFile is not true && File.Exists(file) ? File.ReadAllText(file) : null);
        at.Story.Objects.Add(shape);
        at.SetSpan(at.End, at.End);
        return shape;
    }
}

// Stand-in for Word's Field and Fields: a field has a code (its own little story) and a result (a range of the text).
using System.Collections;

namespace Microsoft.Office.Interop.Word;

public class Field
{
    internal Field(Range result, string code)
    {
        Result = result;
        var codeStory = new Story(result.Story.Document);
        codeStory.Text.Append(code);
        Code = new Range(codeStory, 0, code.Length);
    }

    public Range Code { get; }
    public Range Result { get; }

    public void Select() => Result.Select();

    public void Delete()
    {
        Result.Story.Fields.Remove(this);
        Result.Text = "";
    }
}

/// <summary>The fields of a story (a document's main text, a text box) whose result lies in the scope range, by position.</summary>
public class Fields : IEnumerable<Field>
{
    readonly Story _story;
    readonly Range _scope;

    internal Fields(Story story, Range scope)
    {
        _story = story;
        _scope = scope;
    }

    List<Field> List() => _story.Fields
        .Where(f => _scope == null || (_scope.Start <= f.Result.Start && f.Result.End <= _scope.End))
        .OrderBy(f => f.Result.Start).ThenByDescending(f => f.Result.End).ToList();

    public int Count => List().Count;

    public Field this[int Index] => List()[Index - 1];

    /// <summary>Puts a field in place of range: code "TYPE text", empty result (the stand-in evaluates no field).</summary>
    public Field Add(Range Range, object Type = null, object Text = null, object PreserveFormatting = null)
    {
        string keyword = Type is WdFieldType.wdFieldKeyWord ? "KEYWORDS" : "";
        string code = string.Join(" ", new[] { keyword, Text as string }.Where(s => !string.IsNullOrEmpty(s)));
        Range.Text = "";
        var field = new Field(new Range(Range.Story, Range.Start, Range.Start), $" {code} ");
        Range.Story.Fields.Add(field);
        return field;
    }

    public IEnumerator<Field> GetEnumerator() => List().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

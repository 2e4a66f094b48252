namespace Microsoft.Office.Interop.Word {
public enum WdColor { wdColorAutomatic = -16777216, wdColorRed = 255, wdColorGreen = 32768, wdColorWhite = 16777215 }
public class Range { public int Start; public int End; public string Text; }
public class Field { public Range Result; public Range Code; }
public class Fields : System.Collections.Generic.List<Field> {}
}

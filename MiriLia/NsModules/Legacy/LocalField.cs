/*
 * Wraps Word fields and content controls as records of text, code, character span and source
 * object. Init keeps only the fields whose result begins at or after a given position, in the
 * collection's enumeration order.
 */
using Microsoft.Office.Interop.Word;
using System.Collections.Generic;

namespace MiriLia.NsModules.Legacy {
    public class LocalField {
        public LocalField(Field field) {
            Text = field.Result?.Text;
            Code = field.Code?.Text;
            Start = field.Result.Start;
            End = field.Result.End;
            Field = field;
        }

        /// <summary>
        /// A content control has no separate code, so its tag serves as both Text and Code.
        /// </summary>
        public LocalField(ContentControl contentControl) {
            Text = contentControl.Tag;
            Code = contentControl.Tag;
            Start = contentControl.Range.Start;
            End = contentControl.Range.End;
            ContentControl = contentControl;
        }

        public string Text { get; set; }
        public string Code { get; set; }
        public int Start { get; set; }
        public int End { get; set; }
        public Field Field { get; set; }
        public ContentControl ContentControl { get; set; }

        internal static List<LocalField> Init(Fields fields, double start) {
            var list = new List<LocalField>();
            foreach (Field field in fields) {
                // Fields without a result are skipped; with start 10.0, a result starting at 9 is
                // dropped and one starting at 10 is kept.
                if (field.Result != null && !(field.Result.Start < start)) {
                    list.Add(new LocalField(field));
                }
            }
            return list;
        }
    }
}

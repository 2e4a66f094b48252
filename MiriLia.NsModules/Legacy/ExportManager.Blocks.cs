using System.Collections.Generic;
using Microsoft.Office.Interop.Word;
using Range = Microsoft.Office.Interop.Word.Range;

namespace MiriLia.NsModules.Legacy
{
    /// <summary>
    /// Blocchi ripetuti del template (delimitati da bookmark), tabelle raggiunte per bookmark e immagini nelle caselle
    /// di testo.
    /// </summary>
    public partial class ExportManager
    {
        /// <summary>
        /// Range dall'inizio del bookmark iniziale alla fine di quello finale; vuoto (0, 0) se uno dei due manca.
        /// </summary>
        private Range GetRangeByBookmarks(string bookmarkBegin, string bookmarkEnd)
        {
            int start = 0;
            int end = 0;
            if (_doc.Bookmarks.Exists(bookmarkBegin) && _doc.Bookmarks.Exists(bookmarkEnd))
            {
                start = _doc.Bookmarks[bookmarkBegin].Range.Start;
                end = _doc.Bookmarks[bookmarkEnd].Range.End;
            }
            return _doc.Range(start, end);
        }

        /// <summary>
        /// Tabella che contiene il bookmark, o null se il bookmark manca o non è in una tabella.
        /// </summary>
        private Table? NavigateToTableByBookmark(string bookmark)
        {
            Table? table = null;
            if (_doc.Bookmarks.Exists(bookmark))
            {
                Range range = _doc.Bookmarks[bookmark].Range;
                if (range.Tables.Count > 0)
                {
                    table = range.Tables[1];
                }
            }
            return table;
        }

        /// <summary>
        /// Incolla, su una nuova pagina dopo il blocco corrente, la copia vuota del blocco tenuta in docTemp e sposta
        /// sulla copia i bookmark del blocco e quello della tabella indicata, così che i campi e la tabella che
        /// seguono siano quelli della copia.
        /// </summary>
        /// <returns>Inizio della copia: i campi da riempire per il report successivo partono da qui.</returns>
        private int CopyTemplate(Document docTemp, int index, string bookmarkBegin, string bookmarkEnd, string bookmarkTable = null)
        {
            Log.Debug($"Begin - copia {index + 1}");
            Range block = GetRangeByBookmarks(bookmarkBegin, bookmarkEnd);

            // posizione della tabella col bookmark tra le tabelle del blocco
            int tableNumber = 0;
            if (bookmarkTable != null && _doc.Bookmarks.Exists(bookmarkTable))
            {
                for (int t = 1; t <= block.Tables.Count; t++)
                {
                    if (block.Tables[t].Range.Start == _doc.Bookmarks[bookmarkTable].Range.Start)
                        tableNumber = t;
                }
            }

            NuovaPagina(block);
            int start = _doc.Bookmarks[bookmarkEnd].Range.End;
            Range copy = _doc.Range(start, start);
            docTemp.Range().Copy();
            copy.Paste();

            _doc.Bookmarks.Add(bookmarkBegin, _doc.Range(start, start));
            _doc.Bookmarks.Add(bookmarkEnd, _doc.Range(copy.End, copy.End));
            if (tableNumber > 0 && copy.Tables.Count >= tableNumber)
            {
                _doc.Bookmarks.Add(bookmarkTable, copy.Tables[tableNumber].Range);
            }
            Log.Debug("End");
            return start;
        }

        /// <summary>
        /// In una casella di testo ogni immagine dopo la prima va in una nuova casella sotto la precedente.
        /// </summary>
        private void AddImage(Field f, List<LegacyReportGrafico> bmps, Shape shape)
        {
            if (shape == null)
            {
                AddImage(f, bmps);
                return;
            }
            for (int i = 0; i < bmps.Count; i++)
            {
                if (i > 0)
                {
                    shape = NewShapeGraphic(shape, ref f);
                }
                AddImage(f, new List<LegacyReportGrafico> { bmps[i] });
            }
        }
    }
}

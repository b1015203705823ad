using SpindleSSMSAddInCore;
using EnvDTE;

namespace SpindleSSMSAddIn12
{
    /// <summary>
    /// Wraps one EnvDTE document so the shared core can read and write its text; every member works
    /// through the document's current selection.
    /// </summary>
    class AddIn12DocumentWrapper : IDocumentWrapper
    {
        Document _doc;

        public AddIn12DocumentWrapper(Document doc)
        {
            _doc = doc;
        }

        public string Text
        {
            get
            {
                 TextSelection objSelection = (TextSelection)_doc.Selection;
                 return objSelection.Text;
            }

            // Insert replaces the selected text, so setting this with nothing selected inserts at
            // the caret instead.
            set
            {
                TextSelection objSelection = (TextSelection)_doc.Selection;
                objSelection.Insert(value);
            }
        }

        /// <summary>
        /// Returns the selection, or when nothing is selected, selects the word at the caret first
        /// and returns that; the selection is left changed.
        /// </summary>
        public string CurrentWord
        {
            get
            {
                TextSelection objSelection = (TextSelection)_doc.Selection;
                string res = objSelection.Text;
                if (string.IsNullOrEmpty(res))
                {
                    SelectCurrentWord();
                    res = objSelection.Text;
                }
                return res;
            }
        }

        internal void SelectCurrentWord()
        {
            TextSelection objSelection = (TextSelection)_doc.Selection;
            VirtualPoint activePoint = objSelection.ActivePoint;
            EditPoint editPoint = activePoint.CreateEditPoint();
            // Moving to the start of the word before extending right makes the selection cover the
            // whole word, not just the part after the caret. At the start of a word (no word
            // character before the caret) WordLeft would reach the word before, so it is skipped.
            EditPoint before = activePoint.CreateEditPoint();
            before.CharLeft();
            if (System.Text.RegularExpressions.Regex.IsMatch(before.GetText(editPoint), @"^\w$"))
                editPoint.WordLeft();
            objSelection.MoveToPoint(editPoint);
            objSelection.WordRight(true);
        }
    }
}

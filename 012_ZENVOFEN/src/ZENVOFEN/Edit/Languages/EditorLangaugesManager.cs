/*
 * Fills a language menu for one file from a set of highlighting definitions. It adds one
 * LangaugeMenuItem per definition, headed by its name, then a final item headed "None", each tied
 * to the same FileViewModel through fmv.
 */
using ZENVOFEN.Model;
using ZENVOFEN.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ZENVOFEN.Edit.Languages
{
    public static class EditorLangaugesManager
    {
        public static bool InitializeLanguages(ICollection<IHighlightingDefinition> HighlightingDefinitions, ObservableCollection<IMenuItemEx> EditorLanguages, FileViewModel fileVM)
        {
            IMenuItemEx item = null;

                // Items are appended, so any entries already in EditorLanguages stay ahead of the
                // new ones.
                foreach (var lang in HighlightingDefinitions)
                {
                    IMenuItemEx obj = new LangaugeMenuItem();
                
                 obj.Header = lang.Name;
                 obj.fmv = fileVM;
                EditorLanguages.Add(obj);
                }

            IMenuItemEx separatorobj = new LangaugeMenuItem();
            separatorobj.Header = "Separator";
            separatorobj.IsSeparator = true;
            separatorobj.fmv = fileVM;


            item = new LangaugeMenuItem();
            item.Header = "None";
            item.fmv = fileVM;
            EditorLanguages.Add(item);

            // The method returns false on every call, whatever was added.
            return false;

        }
    }
}

// Host example, standing in for Outlook's data: builds the stand-in Outlook with a VBA project from .bas/.cls files and a mail.
using System.Collections.Generic;
using System.IO;
using System.Text;
using NetOffice.OutlookApi;
using NetOffice.VBIDEApi;
using NetOffice.VBIDEApi.Enums;
using Document = NetOffice.WordApi.Document;

namespace OutlookHost
{
    /// <summary>
    /// Builds the stand-in Outlook the add-in is loaded into: a VBA project made of .bas/.cls
    /// files and an open mail whose body is a Word document.
    /// </summary>
    public static class StandInOutlook
    {
        /// <summary>
        /// One component per file (.cls a class module, any other a standard module), named after
        /// the file; the first one is shown in the active code pane. All start saved.
        /// </summary>
        public static Application Create(IEnumerable<string> moduleFiles, string mailText)
        {
            Application app = new Application(null, null);
            app.VBE = new VBE(app, null);
            foreach (string file in moduleFiles)
            {
                VBComponent comp = app.VBE.ActiveVBProject.VBComponents.Add(
                    Path.GetExtension(file).ToLowerInvariant() == ".cls" ? vbext_ComponentType.vbext_ct_ClassModule : vbext_ComponentType.vbext_ct_StdModule);
                comp.Name = Path.GetFileNameWithoutExtension(file);
                comp.CodeModule.AddFromString(ModuleCode(File.ReadAllText(file, Encoding.GetEncoding(1252))));
                comp.Save();
                if (app.VBE.ActiveCodePane == null)
                {
                    app.VBE.ActiveCodePane = comp.CodeModule.CodePane;
                }
            }

            Document doc = new Document(null, null);
            doc.Content.Text = mailText ?? "";
            doc.Application.Selection.SetRange(0, 0);
            app.Inspector = new _Inspector(app, null) { CurrentItem = new MailItem(app, null), WordEditor = doc };
            app.Explorer = new _Explorer(app, null);
            return app;
        }

        public static VBE GetVBE(Application app)
        {
            return app.VBE;
        }

        public static Document GetDocument(Application app)
        {
            return app.Inspector?.WordEditor as Document;
        }

        /// <summary>The code as the VBE shows it after an import: without the export header
        /// (VERSION, BEGIN … END, Attribute lines) and without the trailing line break.</summary>
        public static string ModuleCode(string fileText)
        {
            List<string> lines = new List<string>(fileText.Replace("\r\n", "\n").Split('\n'));
            bool inBegin = false;
            while (lines.Count > 0)
            {
                string line = lines[0].Trim();
                if (line.StartsWith("VERSION ") || line == "BEGIN")
                {
                    inBegin = inBegin || line == "BEGIN";
                }
                else if (inBegin)
                {
                    inBegin = line != "END";
                }
                else if (!line.StartsWith("Attribute VB_"))
                {
                    break;
                }
                lines.RemoveAt(0);
            }
            return string.Join("\r\n", lines).TrimEnd('\r', '\n');
        }
    }
}

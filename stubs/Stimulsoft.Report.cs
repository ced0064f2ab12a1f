// Stand-in for Stimulsoft Reports.Net (Stimulsoft.Report, a commercial report engine, renderer and web viewer that
// cannot be had here): only the members the report pages call. StiReport.Load reads the report definition (.mrt, the
// StiSerializer XML: ReportName, ReportDescription, Dictionary/Databases, Dictionary/DataSources with their Parameters
// and SqlCommand, Pages); the indexer and the data-source parameters hold the values the page fills; Render "renders"
// the report as plain lines (name, description, parameter values, data sources and their commands), without running
// any query; ExportDocument writes those lines as a plain one-font PDF file; StiWebViewer writes them as HTML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using Stimulsoft.Report.Components;
using Stimulsoft.Report.Dialogs;
using Stimulsoft.Report.Dictionary;

namespace Stimulsoft.Report
{
    public enum StiExportFormat
    {
        None,
        Pdf,
        Html,
        Text,
        Csv
    }

    public class StiReport
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly StiComponentsCollection components = new StiComponentsCollection();

        public StiReport()
        {
            ReportName = "Report";
            ReportDescription = "";
            Dictionary = new StiDictionary();
        }

        public string ReportName { get; set; }

        public string ReportDescription { get; set; }

        public string ReportFile { get; private set; }

        public StiDictionary Dictionary { get; private set; }

        public bool IsRendered { get; private set; }

        /// <summary>The lines of the last Render.</summary>
        public List<string> RenderedLines { get; private set; }

        public object this[string name]
        {
            get
            {
                object value;
                return values.TryGetValue(name, out value) ? value : null;
            }
            set
            {
                values[name] = value;
            }
        }

        /// <summary>
        /// This stub throws a plain Exception when the root element is not StiSerializer, and
        /// ignores everything in the file beyond the elements read below, while Stimulsoft loads
        /// the whole definition.
        /// </summary>
        public void Load(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlElement root = doc.DocumentElement;
            if (root == null || root.Name != "StiSerializer")
            {
                throw new Exception(string.Format("'{0}' is not a report definition (.mrt) file", Path.GetFileName(path)));
            }

            ReportFile = path;
            ReportName = Text(root, "ReportName") ?? Path.GetFileNameWithoutExtension(path);
            ReportDescription = Text(root, "ReportDescription") ?? "";
            Dictionary = new StiDictionary();
            components.Clear();
            values.Clear();
            IsRendered = false;

            XmlElement dictionary = root["Dictionary"];
            if (dictionary != null)
            {
                foreach (XmlElement db in Children(dictionary["Databases"]))
                {
                    StiDatabase database = Type(db).EndsWith("StiSqlDatabase") ? new StiSqlDatabase() : new StiDatabase();
                    database.Name = Text(db, "Name") ?? db.Name;
                    if (database is StiSqlDatabase)
                    {
                        ((StiSqlDatabase)database).ConnectionString = Text(db, "ConnectionString") ?? "";
                    }
                    Dictionary.Databases.Add(database);
                }

                foreach (XmlElement ds in Children(dictionary["DataSources"]))
                {
                    StiDataSource source = Type(ds).EndsWith("StiSqlSource") ? new StiSqlSource() : new StiDataSource();
                    source.Name = Text(ds, "Name") ?? ds.Name;
                    if (source is StiSqlSource)
                    {
                        StiSqlSource sql = (StiSqlSource)source;
                        sql.SqlCommand = Text(ds, "SqlCommand") ?? "";
                        int timeout;
                        if (int.TryParse(Text(ds, "CommandTimeout"), out timeout))
                        {
                            sql.CommandTimeout = timeout;
                        }
                    }
                    XmlElement parameters = ds["Parameters"];
                    if (parameters != null)
                    {
                        foreach (XmlNode value in parameters.ChildNodes)
                        {
                            // each parameter: "name,expression,type,size", the name XML-encoded (_x0040_ = @)
                            string[] parts = value.InnerText.Split(',');
                            if (parts[0].Length > 0)
                            {
                                StiDataParameter parameter = new StiDataParameter();
                                parameter.Name = XmlConvert.DecodeName(parts[0]);
                                // Only the name and expression are kept; the type and size parts
                                // are dropped in this stub, and Expression is never evaluated,
                                // while Stimulsoft computes parameter values from their
                                // expressions.
                                parameter.Expression = parts.Length > 1 ? parts[1] : "";
                                source.Parameters.Add(parameter);
                            }
                        }
                    }
                    Dictionary.DataSources.Add(source);
                }
            }

            AddComponents(root["Pages"]);
        }

        void AddComponents(XmlElement list)
        {
            foreach (XmlElement item in Children(list))
            {
                // Every component becomes either a StiForm or a plain StiComponent holding only
                // its name, so the properties of Stimulsoft's own component types are not kept.
                StiComponent component = Type(item).EndsWith("StiForm") ? new StiForm() : new StiComponent();
                component.Name = Text(item, "Name") ?? item.Name;
                components.Add(component);
                AddComponents(item["Components"]);
            }
        }

        static IEnumerable<XmlElement> Children(XmlElement list)
        {
            List<XmlElement> children = new List<XmlElement>();
            if (list != null)
            {
                foreach (XmlNode node in list.ChildNodes)
                {
                    if (node is XmlElement)
                    {
                        children.Add((XmlElement)node);
                    }
                }
            }
            return children;
        }

        static string Type(XmlElement element)
        {
            return element.GetAttribute("type");
        }

        static string Text(XmlElement parent, string name)
        {
            XmlElement child = parent[name];
            return child == null ? null : child.InnerText;
        }

        public StiComponentsCollection GetComponents()
        {
            return components;
        }

        public void Render()
        {
            Render(true);
        }

        /// <summary>
        /// showProgress has no effect in this stub, and no page layout or data fetch happens, both
        /// of which Stimulsoft's Render does.
        /// </summary>
        public void Render(bool showProgress)
        {
            List<string> lines = new List<string>();
            lines.Add(ReportName);
            if (!string.IsNullOrEmpty(ReportDescription))
            {
                lines.Add(ReportDescription);
            }
            lines.Add(string.Format(CultureInfo.InvariantCulture, "Rendered {0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
            lines.Add("");

            List<string> shown = new List<string>();
            foreach (StiDataSource source in Dictionary.DataSources)
            {
                lines.Add(string.Format("Data source: {0}", source.Name));
                if (source is StiSqlSource)
                {
                    lines.Add(string.Format("  Command: {0}", ((StiSqlSource)source).SqlCommand.Trim()));
                }
                foreach (StiDataParameter parameter in source.Parameters)
                {
                    object value = parameter.ParameterValue ?? this[parameter.Name];
                    lines.Add(string.Format("  Parameter {0} = {1}", parameter.Name, value));
                    shown.Add(parameter.Name);
                }
            }
            foreach (KeyValuePair<string, object> value in values)
            {
                if (!shown.Contains(value.Key))
                {
                    lines.Add(string.Format("Value {0} = {1}", value.Key, value.Value));
                }
            }

            RenderedLines = lines;
            IsRendered = true;
        }

        /// <summary>
        /// Only Pdf yields a PDF in this stub; every other format, Html and Csv included, is
        /// written as the rendered lines in plain text, unlike Stimulsoft's exporters.
        /// </summary>
        public void ExportDocument(StiExportFormat format, string file)
        {
            if (!IsRendered)
            {
                Render(false);
            }
            string folder = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            if (format == StiExportFormat.Pdf)
            {
                File.WriteAllBytes(file, PlainPdf.Write(ReportName, RenderedLines));
            }
            else
            {
                File.WriteAllLines(file, RenderedLines.ToArray());
            }
        }
    }

    /// <summary>
    /// A plain PDF 1.4 file: Helvetica text lines, 50 lines a page.
    /// </summary>
    static class PlainPdf
    {
        public static byte[] Write(string title, List<string> lines)
        {
            const int perPage = 50;
            List<List<string>> pages = new List<List<string>>();
            for (int i = 0; i < lines.Count || pages.Count == 0; i += perPage)
            {
                pages.Add(lines.GetRange(i, Math.Max(0, Math.Min(perPage, lines.Count - i))));
            }

            // objects: 1 catalog, 2 pages, 3 font, 4 info, then a page and its content per page
            List<string> objects = new List<string>();
            StringBuilder kids = new StringBuilder();
            for (int p = 0; p < pages.Count; p++)
            {
                kids.AppendFormat("{0} 0 R ", 5 + p * 2);
            }
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add(string.Format("<< /Type /Pages /Kids [{0}] /Count {1} >>", kids.ToString().Trim(), pages.Count));
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
            objects.Add(string.Format("<< /Title ({0}) /Producer (Stimulsoft.Report stand-in) >>", Escape(title)));
            for (int p = 0; p < pages.Count; p++)
            {
                StringBuilder content = new StringBuilder();
                content.Append("BT /F1 10 Tf 14 TL 50 800 Td\n");
                foreach (string line in pages[p])
                {
                    content.AppendFormat("({0}) Tj T*\n", Escape(line));
                }
                content.Append("ET");
                objects.Add(string.Format("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {0} 0 R >>", 6 + p * 2));
                objects.Add(string.Format("<< /Length {0} >>\nstream\n{1}\nendstream", content.Length, content));
            }

            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.AppendFormat("{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]);
            }
            int xref = pdf.Length;
            pdf.AppendFormat("xref\n0 {0}\n0000000000 65535 f \n", objects.Count + 1);
            foreach (int offset in offsets)
            {
                pdf.AppendFormat("{0:D10} 00000 n \n", offset);
            }
            pdf.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R /Info 4 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Count + 1, xref);
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        /// <summary>
        /// Characters outside printable ASCII become '?' and tabs or line breaks become spaces, so
        /// non-Latin text is lost from this stub's PDF, which Stimulsoft's PDF export keeps.
        /// </summary>
        static string Escape(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in text ?? "")
            {
                if (c == '\\' || c == '(' || c == ')')
                {
                    sb.Append('\\').Append(c);
                }
                else if (c < 32 || c > 126)
                {
                    sb.Append(c == '\t' || c == '\r' || c == '\n' ? ' ' : '?');
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}

namespace Stimulsoft.Report.Components
{
    public class StiComponent
    {
        public StiComponent()
        {
            Visible = true;
        }

        public string Name { get; set; }

        public bool Visible { get; set; }
    }

    public class StiComponentsCollection : List<StiComponent>
    {
    }
}

namespace Stimulsoft.Report.Dialogs
{
    public class StiForm : StiComponent
    {
    }
}

namespace Stimulsoft.Report.Dictionary
{
    public class StiDictionary
    {
        public StiDictionary()
        {
            Databases = new StiDatabaseCollection();
            DataSources = new StiDataSourcesCollection();
        }

        public StiDatabaseCollection Databases { get; private set; }

        public StiDataSourcesCollection DataSources { get; private set; }
    }

    public class StiDatabase
    {
        public string Name { get; set; }
    }

    public class StiSqlDatabase : StiDatabase
    {
        public string ConnectionString { get; set; }
    }

    public class StiDatabaseCollection : List<StiDatabase>
    {
    }

    public class StiDataSource
    {
        public StiDataSource()
        {
            Parameters = new StiDataParametersCollection();
        }

        public string Name { get; set; }

        public StiDataParametersCollection Parameters { get; private set; }
    }

    public class StiSqlSource : StiDataSource
    {
        public StiSqlSource()
        {
            CommandTimeout = 30;
        }

        public string SqlCommand { get; set; }

        public int CommandTimeout { get; set; }
    }

    public class StiDataSourcesCollection : List<StiDataSource>
    {
    }

    public class StiDataParameter
    {
        public string Name { get; set; }

        public string Expression { get; set; }

        public object ParameterValue { get; set; }
    }

    public class StiDataParametersCollection : List<StiDataParameter>
    {
        /// <summary>The parameter of that name, or null.</summary>
        public StiDataParameter this[string name]
        {
            get { return Find(p => p.Name == name); }
        }
    }
}

namespace Stimulsoft.Report.Web
{
    /// <summary>
    /// The web viewer: writes the rendered lines of its report as HTML.
    /// </summary>
    public class StiWebViewer : WebControl
    {
        public StiReport Report { get; set; }

        /// <summary>
        /// A null Report renders nothing; otherwise this stub renders the report if needed and
        /// writes one div per line, with none of the toolbar, paging or export controls of
        /// Stimulsoft's viewer.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (Report == null)
            {
                return;
            }
            if (!Report.IsRendered)
            {
                Report.Render(false);
            }
            writer.Write("<div class=\"sti-report\">");
            foreach (string line in Report.RenderedLines)
            {
                writer.Write("<div>{0}</div>", HttpUtility.HtmlEncode(line));
            }
            writer.Write("</div>");
        }
    }
}

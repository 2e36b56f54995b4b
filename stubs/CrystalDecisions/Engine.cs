// Stand-in for CrystalDecisions.CrystalReports.Engine (ReportDocument, Database.Tables, ReportDefinition
// .Sections, SubreportObject): keeps the report file name, parameter values and table logon info;
// ExportToDisk writes a one-page PDF listing the report file and its parameter values. No rendering.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument : IDisposable
    {
        private string fileName;
        private readonly List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();

        public ReportDocument()
        {
            Database = new Database();
            ReportDefinition = new ReportDefinition();
        }

        public Database Database { get; private set; }
        public ReportDefinition ReportDefinition { get; private set; }

        // Setting the file name loads the report, as Load does.
        public string FileName
        {
            get { return fileName; }
            set { Load(value); }
        }

        public void Load(string filename)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException("Load report failed: file not found.", filename);
            }
            Open(filename);
        }

        internal void Open(string name)
        {
            Close();
            fileName = name;
            // Every opened report gets exactly one table, Table1, and one section, Section1, with
            // no report objects, whatever the file holds; Crystal Reports reads tables, sections
            // and subreport objects from the report design instead.
            Database.Tables.Add(new Table("Table1"));
            ReportDefinition.Sections.Add(new Section("Section1"));
        }

        public void SetParameterValue(string name, object val)
        {
            CheckLoaded();
            parameters.RemoveAll(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase));
            parameters.Add(new KeyValuePair<string, object>(name, val));
        }

        public void ExportToDisk(ExportFormatType formatType, string fileName)
        {
            CheckLoaded();
            if (formatType != ExportFormatType.PortableDocFormat)
            {
                throw new NotSupportedException("Only PortableDocFormat export is supported.");
            }
            List<string> lines = new List<string>();
            lines.Add("Report: " + this.fileName);
            foreach (KeyValuePair<string, object> p in parameters)
            {
                lines.Add(p.Key + "=" + Convert.ToString(p.Value, CultureInfo.InvariantCulture));
            }
            File.WriteAllBytes(fileName, PdfWriter.OnePage(lines));
        }

        public void Close()
        {
            fileName = null;
            parameters.Clear();
            Database.Tables.Clear();
            ReportDefinition.Sections.Clear();
        }

        public void Dispose()
        {
            Close();
        }

        private void CheckLoaded()
        {
            if (fileName == null)
            {
                throw new InvalidOperationException("Load report failed: no report is loaded.");
            }
        }
    }

    public class Database
    {
        public Database()
        {
            Tables = new Tables();
        }

        public Tables Tables { get; private set; }
    }

    public class Tables : List<Table>
    {
    }

    public class Table
    {
        public Table(string name)
        {
            Name = name;
            Location = name;
            LogOnInfo = new TableLogOnInfo { TableName = name };
        }

        public string Name { get; private set; }
        public string Location { get; set; }
        public TableLogOnInfo LogOnInfo { get; private set; }

        public void ApplyLogOnInfo(TableLogOnInfo logOnInfo)
        {
            // Only stores the logon info and never connects, unlike Crystal Reports, which uses it
            // to log the table on to its database.
            LogOnInfo = logOnInfo;
        }
    }

    public class ReportDefinition
    {
        public ReportDefinition()
        {
            Sections = new Sections();
        }

        public Sections Sections { get; private set; }
    }

    public class Sections : List<Section>
    {
    }

    public class Section
    {
        public Section(string name)
        {
            Name = name;
            ReportObjects = new ReportObjects();
        }

        public string Name { get; private set; }
        public ReportObjects ReportObjects { get; private set; }
    }

    public class ReportObjects : List<ReportObject>
    {
    }

    public class ReportObject
    {
        public ReportObject(string name, ReportObjectKind kind)
        {
            Name = name;
            Kind = kind;
        }

        public string Name { get; private set; }
        public ReportObjectKind Kind { get; private set; }
    }

    public class SubreportObject : ReportObject
    {
        public SubreportObject(string name, string subreportName)
            : base(name, ReportObjectKind.SubreportObject)
        {
            SubreportName = subreportName;
        }

        public string SubreportName { get; private set; }

        public ReportDocument OpenSubreport(string subreportName)
        {
            ReportDocument subreport = new ReportDocument();
            // Opens a new, empty report under the subreport name without reading any file, unlike
            // Crystal Reports, which returns the subreport embedded in the parent report.
            subreport.Open(subreportName);
            return subreport;
        }
    }

    // Writes a one-page PDF of text lines in Helvetica, with the byte offsets its xref table needs.
    internal static class PdfWriter
    {
        public static byte[] OnePage(List<string> lines)
        {
            StringBuilder text = new StringBuilder("BT /F1 11 Tf 14 TL 50 750 Td\n");
            foreach (string line in lines)
            {
                text.Append("(").Append(Escape(line)).Append(") Tj T*\n");
            }
            text.Append("ET\n");

            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + text.Length + " >>\nstream\n" + text + "endstream"
            };

            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
            {
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n")
                .Append(xref).Append("\n%%EOF\n");

            // Every character is one byte (see Escape), so string positions are byte offsets.
            return Encoding.GetEncoding(28591).GetBytes(pdf.ToString());
        }

        private static string Escape(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s ?? string.Empty)
            {
                if (c == '\\' || c == '(' || c == ')')
                {
                    sb.Append('\\').Append(c);
                }
                else if (c < ' ')
                {
                    sb.Append(' ');
                }
                else if (c > '\u00ff' || (c >= '\u007f' && c < '\u00a0'))
                {
                    sb.Append('?');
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

// Stand-in for the Windows Installer engine (msi.dll and its managed API), which needs a Windows host.
// A package here is a plain XML form of the MSI tables:
// <Database><Table Name="Feature"><Row Feature="F1" Feature_Parent="" Title="..."/></Table></Database>
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.WindowsInstaller
{
    public sealed class Database : IDisposable
    {
        private static readonly Regex query = new Regex(@"^\s*select\s+\*\s+from\s+(\w+)\s*(?:where\s+(.*?))?\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex condition = new Regex(@"^\s*(\w+)\s*=\s*'([^']*)'\s*$");

        private readonly XDocument document;

        public Database(string filePath, DatabaseOpenMode mode)
        {
            this.FilePath = filePath;
            this.document = XDocument.Load(filePath);
        }

        internal string FilePath { get; private set; }

        /// <summary>
        /// Merges a transform of the same form: each of its rows replaces the row with the same
        /// key (the first column) or is added.
        /// </summary>
        public void ApplyTransform(string transformFile)
        {
            foreach (XElement table in XDocument.Load(transformFile).Root.Elements("Table"))
            {
                XElement target = this.FindTable((string)table.Attribute("Name"));
                if (target == null)
                {
                    this.document.Root.Add(target = new XElement("Table", table.Attribute("Name")));
                }
                foreach (XElement row in table.Elements("Row"))
                {
                    XAttribute key = row.Attributes().First();
                    XElement old = target.Elements("Row").FirstOrDefault(r => (string)r.Attribute(key.Name) == key.Value);
                    if (old != null)
                        old.ReplaceWith(new XElement(row));
                    else
                        target.Add(new XElement(row));
                }
            }
        }

        /// <summary>
        /// Runs "select * from Table [where Col='v' or Col='v' ...]"; any other query, or a table
        /// the package lacks, throws.
        /// </summary>
        public IList<Record> ReadView(string sql)
        {
            Match match = query.Match(sql);
            if (!match.Success)
                throw new InstallerException(1615, "SQL query syntax invalid or unsupported: " + sql);
            XElement table = this.FindTable(match.Groups[1].Value);
            if (table == null)
                throw new InstallerException(1615, "Table not found: " + match.Groups[1].Value);
            var conditions = new List<Tuple<string, string>>();
            if (match.Groups[2].Success)
            {
                foreach (string part in Regex.Split(match.Groups[2].Value, @"\s+or\s+", RegexOptions.IgnoreCase))
                {
                    Match c = condition.Match(part);
                    if (!c.Success)
                        throw new InstallerException(1615, "SQL query syntax invalid or unsupported: " + sql);
                    conditions.Add(Tuple.Create(c.Groups[1].Value, c.Groups[2].Value));
                }
            }
            return table.Elements("Row")
                .Where(r => conditions.Count == 0 || conditions.Any(c => (string)r.Attribute(c.Item1) == c.Item2))
                .Select(r => new Record(r.Attributes().Select(a => a.Name.LocalName).ToArray(), r.Attributes().Select(a => (object)a.Value).ToArray()))
                .ToList();
        }

        internal string ReadProperty(string name)
        {
            XElement table = this.FindTable("Property");
            return table == null ? null : table.Elements("Row").Where(r => (string)r.Attribute("Property") == name).Select(r => (string)r.Attribute("Value")).FirstOrDefault();
        }

        private XElement FindTable(string name)
        {
            return this.document.Root.Elements("Table").FirstOrDefault(t => (string)t.Attribute("Name") == name);
        }

        public void Dispose()
        {
        }
    }
}

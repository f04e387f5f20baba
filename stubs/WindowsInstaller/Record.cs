// Stand-in for the Windows Installer engine (msi.dll and its managed API), which needs a Windows host.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.WindowsInstaller
{
    /// <summary>
    /// A row of a view or a message: fields 1..n hold the values, field 0 a message template.
    /// </summary>
    public sealed class Record : IDisposable
    {
        private readonly string[] columns;
        private readonly object[] fields;

        internal Record(string[] columns, object[] values, string template = null)
        {
            this.columns = columns;
            this.fields = new object[values.Length + 1];
            this.fields[0] = template;
            values.CopyTo(this.fields, 1);
        }

        internal static Record Message(string template, params object[] values)
        {
            return new Record(values.Select((v, i) => (i + 1).ToString(CultureInfo.InvariantCulture)).ToArray(), values, template);
        }

        /// <summary>
        /// The value of a view column; a column the row does not have reads as an empty string.
        /// </summary>
        public object this[string column]
        {
            get
            {
                int index = Array.IndexOf(this.columns, column);
                return index < 0 ? "" : this.fields[index + 1] ?? "";
            }
        }

        public string[] Columns
        {
            get { return this.columns; }
        }

        public int FieldCount
        {
            get { return this.fields.Length - 1; }
        }

        public int[] IntegerData
        {
            get
            {
                return this.fields.Select(f =>
                {
                    int value;
                    return int.TryParse(Convert.ToString(f, CultureInfo.InvariantCulture), out value) ? value : 0;
                }).ToArray();
            }
        }

        public string[] StringData
        {
            get { return this.fields.Select(f => Convert.ToString(f, CultureInfo.InvariantCulture)).ToArray(); }
        }

        public bool IsNull(int field)
        {
            return field >= this.fields.Length || this.fields[field] == null;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Fills the template of field 0, "[1]" with field 1 and so on; without a template the
        /// fields are listed as "1: value 2: value".
        /// </summary>
        public override string ToString()
        {
            string[] data = this.StringData;
            if (this.IsNull(0))
                return string.Join(" ", data.Skip(1).Select((v, i) => (i + 1) + ": " + v));
            return Regex.Replace(data[0], @"\[(\d+)\]", m =>
            {
                int field = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                return field < data.Length ? data[field] : "";
            });
        }
    }
}

/*
 * Holds one text per LCID, parsed from a single-line "{lcid:text}" string. It returns the entry
 * for the current session's culture, or rebuilds the full string.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// 提供一种多语言,单行字符串格式的文本途径,格式为 {1033:文本} //1033对应的是LCID
    /// </summary>
    public class MutiLuanguageText
    {
        private ConcurrentDictionary<string, string> dicts = new ConcurrentDictionary<string, string>();

        public MutiLuanguageText()
        { 
        
        }

        public MutiLuanguageText(string value)
        {
            if (value == null)
                value = "";
            // Each match needs a key and a text free of braces and colons. "{1033:Setup}{2052:X}"
            // yields two entries, and a repeated key keeps its first text.
            var ms = Regex.Matches(value, "{([^{}:]*):([^{}:]*)}",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (ms.Count > 0)
            {
                foreach (Match m in ms)
                {
                    if (m.Groups.Count == 3)
                    {
                        dicts.TryAdd(m.Groups[1].Value, m.Groups[2].Value);
                    }
                }
            }
            else
            {
                // With no match, including null or empty input, the whole string is stored as the
                // 2052 text, so "a:b" is kept unchanged.
                this.AddOrUpdate(2052, value);
            }
        }


        /// <summary>
        /// TryAdd leaves an existing entry for the LCID in place; only an absent key is added.
        /// </summary>
        public void AddOrUpdate(int lcid, string value)
        {
            dicts.TryAdd(lcid.ToString(), value);
        }

        public override string ToString()
        {
            string value = "";
            if( SetupSession.Current != null)
                dicts.TryGetValue(SetupSession.Current.CurrentCulture.LCID.ToString(), out value);

            // A missing LCID leaves value null. A missing or empty text falls back when entries
            // exist, to whichever entry the dictionary enumerates first; with none it is "".
            if (string.IsNullOrEmpty(value) && dicts.Count > 0)
            {
                value = dicts.First().Value;
            }

            return value ?? "";
        }

        /// <summary>
        /// Entries are written back in the dictionary's enumeration order, which need not match the
        /// parsed order.
        /// </summary>
        public string GetFullString()
        {
            var builder = new StringBuilder();
            foreach (var t in dicts)
            {
                builder.Append("{" + t.Key + ":" + t.Value + "}");
            }
            return builder.ToString();
        }

    }
}

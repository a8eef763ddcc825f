/*
 * Builds a path relative to ServerUrl: Append escapes each name and value and keeps them in call
 * order, and ToString joins them after '?' with '&'.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace KTCommon.v1
{
    /// <summary>
    /// A server URL relative to ServerUrl: the path and its query, values URL-encoded.
    /// </summary>
    public class UrlBuilder
    {
        private readonly string path;

        private readonly List<string> parameters = new List<string>();

        public UrlBuilder(string path)
        {
            this.path = path;
        }

        public void Append(string name, object value)
        {
            // Values use the invariant culture, so 2.5 is written as 2.5 on any terminal; a null
            // value gives an empty value.
            this.parameters.Add(Uri.EscapeDataString(name) + "=" +
                Uri.EscapeDataString(Convert.ToString(value, CultureInfo.InvariantCulture)));
        }

        public override string ToString()
        {
            if (this.parameters.Count == 0)
            {
                return this.path;
            }
            return this.path + "?" + string.Join("&", this.parameters);
        }
    }
}

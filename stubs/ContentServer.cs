// Stand-in for the content server and its web-service proxies (CCServerProxies) and for the content
// API's column types (JALRANIX_CMAPI). The server's content is a tab-separated file (Url) with a
// header row; field F of a row is read from column F.<lang> where that column has a value.
using System;
using System.IO;
using System.Linq;

namespace CCServerProxies
{
    internal class ContentQuery
    {
        internal QueryConstraint[] constraintFields;
        internal QueryReturn[] returnFields;
        internal string lang;
    }

    internal class QueryConstraint
    {
        internal string name;
        internal string value;
    }

    internal class QueryReturn
    {
        internal string name;
    }

    internal class ContentServiceProxy
    {
        internal string Url;
        internal Security.SecurityContext SecurityContextValue;

        // The rows whose fields equal every constraint (case-insensitive), each as the values of the
        // return fields in order.
        internal string[][] Query(ContentQuery query)
        {
            if (SecurityContextValue == null)
            {
                throw new UnauthorizedAccessException("The call carries no security context.");
            }
            string[] lines = File.ReadAllLines(Url);
            string[] header = lines[0].Split('\t');
            string Field(string[] row, string name)
            {
                int i = Array.IndexOf(header, name + "." + query.lang);
                if (i < 0 || i >= row.Length || row[i] == "")
                {
                    i = Array.IndexOf(header, name);
                }
                return i < 0 || i >= row.Length ? "" : row[i];
            }
            return lines.Skip(1).Select(line => line.Split('\t'))
                .Where(row => (query.constraintFields ?? []).All(c => string.Equals(Field(row, c.name), c.value ?? "", StringComparison.OrdinalIgnoreCase)))
                .Select(row => (query.returnFields ?? []).Select(r => Field(row, r.name)).ToArray())
                .ToArray();
        }
    }
}

namespace CCServerProxies.Security
{
    // Plain sign-in stand-in: a user name.
    internal class SecurityContext
    {
        internal string UserName;
    }
}

namespace JALRANIX_CMAPI.DataTypes
{
    internal enum ColumnDataType { String, Double }
}

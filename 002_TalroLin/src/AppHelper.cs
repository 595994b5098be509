/*
 * Reads the join link that starts the program, lannofen://<jid>&joinauth=…&joinhash=…&compname=…,
 * which ComputerInfo.LegacyConnection and UcDataBinding build. The scheme is stripped, with the '/'
 * that a browser may add at the end, and the rest is split on '&': the jid first, then key=value
 * pieces or the bare flag beta. The string methods load without WPF types, so Mono can test them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace TalroLin
{
    public static class AppHelper
    {
        private const string Scheme = "lannofen://";

        public static IList<string> CleanStartupArgs(StartupEventArgs e)
        {
            return LinkValues(e.Args[0]);
        }

        public static IDictionary<string, string> CleanStartupArguments(StartupEventArgs e)
        {
            return LinkArguments(e.Args[0]);
        }

        private static string[] LinkPieces(string link)
        {
            if (link.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase)) link = link.Substring(Scheme.Length);
            return link.TrimEnd('/').Split('&');
        }

        /// <summary>
        /// The link's values as given, in order: [jid, joinauth, joinhash, compname].
        /// </summary>
        public static IList<string> LinkValues(string link)
        {
            var pieces = LinkPieces(link);
            var values = new List<string> { pieces[0] };
            values.AddRange(pieces.Skip(1).Where(p => p.Contains('=')).Select(p => p.Substring(p.IndexOf('=') + 1)));
            return values;
        }

        /// <summary>
        /// The link's values by key: jid, joinauth and joinhash, and compname (decoded) and beta when
        /// present. A key without a value is left out.
        /// </summary>
        public static IDictionary<string, string> LinkArguments(string link)
        {
            var pieces = LinkPieces(link);
            var arguments = new Dictionary<string, string>();
            if (pieces[0].Length > 0) arguments["jid"] = pieces[0];
            foreach (var piece in pieces.Skip(1))
            {
                var pair = piece.Split(new[] { '=' }, 2);
                if (pair.Length == 2 && pair[1].Length > 0)
                    arguments[pair[0]] = pair[0] == "compname" ? UrlDecode(pair[1]) : pair[1];
                else if (piece == "beta")
                    arguments[piece] = "";
            }
            return arguments;
        }

        /// <summary>
        /// Decodes percent escapes, the inverse of Uri.EscapeDataString.
        /// </summary>
        public static string UrlDecode(string value)
        {
            return Uri.UnescapeDataString(value);
        }

        /// <summary>
        /// Quotes one argument for a Windows command line, so that it reaches the program whole:
        /// inside quotes, a quote is escaped with a backslash, and backslashes before a quote or the
        /// closing quote are doubled.
        /// </summary>
        public static string EncodeParameterArgument(string argument)
        {
            if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0) return argument;
            var quoted = new StringBuilder("\"");
            for (var i = 0; ; i++)
            {
                var backslashes = 0;
                while (i < argument.Length && argument[i] == '\\')
                {
                    i++;
                    backslashes++;
                }
                if (i == argument.Length)
                {
                    quoted.Append('\\', backslashes * 2);
                    break;
                }
                if (argument[i] == '"')
                    quoted.Append('\\', backslashes * 2 + 1).Append('"');
                else
                    quoted.Append('\\', backslashes).Append(argument[i]);
            }
            return quoted.Append('"').ToString();
        }
    }
}

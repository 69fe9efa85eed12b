/*
 * Parses a command-line argument array into a name-to-value table that callers read by name
 * through the indexer. Each argument is split by a regex into a prefix, a name and an optional
 * inline value. A bare argument becomes the value of the name just before it, and a name left
 * without a value is stored as "true". The parse runs once in the constructor, and the first value
 * seen for a name is kept; later duplicates are ignored.
 */
using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;


namespace Garranix.Tools
{
    public class CmdParams
    {
        /// <summary>
        /// StringDictionary stores keys case-insensitively, so "-Out" and "-out" name the same
        /// entry.
        /// </summary>
        StringDictionary Parameters;

        public int Count
        {
            get { return Parameters.Count; }
        }

        public CmdParams(string[] Args)
        {
            Parameters = new StringDictionary();
            // Splits on a leading "-", "--" or "/" and on any "=" or ":". A leading prefix
            // produces an empty first part.
            Regex Splitter = new Regex(@"^-{1,2}|^/|=|:",
                                           RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Strips one optional quote at each end, so a value wrapped in quotes comes back
            // without them.
            Regex Remover = new Regex(@"^['\""]?(.*?)['\""]?$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // Holds a name that is waiting for its value in the next argument; it is null when
            // nothing is pending.
            string sCurrentParameter = null;
            foreach (string Txt in Args)
            {
                // With a limit of 3, "-out=a.txt" gives "", "out", "a.txt" (3 parts), "/v" gives
                // "", "v" (2 parts), and "a.txt" gives one part.
                string[] Parts = Splitter.Split(Txt, 3);
                switch (Parts.Length)
                {
                    // Found a value (for the last parameter
                    // found (space separator))
                    case 1:
                        // A bare value with no pending name is dropped.
                        if (sCurrentParameter != null)
                        {
                            if (!Parameters.ContainsKey(sCurrentParameter))
                            {
                                Parts[0] = Remover.Replace(Parts[0], "$1");
                                Parameters.Add(sCurrentParameter, Parts[0]);
                            }
                            sCurrentParameter = null;
                        }
                        break;

                    // Found just a parameter
                    case 2:
                        // The last parameter is still waiting.
                        // With no value, set it to true.
                        if (sCurrentParameter != null && !Parameters.ContainsKey(sCurrentParameter))
                            Parameters.Add(sCurrentParameter, "true");
                            
                        // Parts[0] is the empty text before the prefix, so the name is Parts[1].
                        sCurrentParameter = Parts[1];
                        break;
                    // Found a parameter and Value
                    case 3:
                        // The last parameter is still waiting.
                        // With no value, set it to true.
                        if (sCurrentParameter != null && !Parameters.ContainsKey(sCurrentParameter))
                            Parameters.Add(sCurrentParameter, "true");

                        sCurrentParameter = Parts[1];

                        // Remove possible quotes around the value
                        if (!Parameters.ContainsKey(sCurrentParameter))
                        {
                            Parts[2] = Remover.Replace(Parts[2], "$1");
                            Parameters.Add(sCurrentParameter, Parts[2]);
                        }
                        sCurrentParameter = null;
                        break;
                }
            }

            // In case a parameter is still waiting
            if (sCurrentParameter != null)
                if (!Parameters.ContainsKey(sCurrentParameter))
                    Parameters.Add(sCurrentParameter, "true");
        }

        /// <summary>
        /// Returns null for a name that was not given, because StringDictionary yields null on a
        /// missing key.
        /// </summary>
        public string this[string Param]
        {
            get
            {
                return Parameters[Param];
            }
        }
    }
}

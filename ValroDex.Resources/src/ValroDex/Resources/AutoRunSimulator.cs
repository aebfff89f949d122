/*
 * Holds a program name and its parameter string, and splits that string into separate arguments on
 * demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValroDex.Resources
{
    public class AutoRunSimulator
    {
        public string Name = string.Empty;
        public string Parameters = string.Empty;

        public AutoRunSimulator(string name)
        {
            this.Name = name;
        }

        public AutoRunSimulator(string name, string parameters)
        {
            this.Name = name;
            this.Parameters = parameters;
        }

        /// <summary>
        /// Splits Parameters left to right: a leading quote takes text up to the next quote,
        /// without the quotes, and skips one following space; otherwise text runs up to the next
        /// space. For example, "a b" c  d (two spaces before d) yields a b, c, an empty entry, and
        /// d. An unclosed quote takes the rest of the text, and a lone quote adds nothing.
        /// </summary>
        public string[] ParametersAsArray
        {
            get
            {
                List<string> array = new List<string>();
                string remaining = this.Parameters;
                while (remaining.Length > 0)
                {
                    if (remaining[0] == '"')
                    {
                        int i = remaining.IndexOf('"', 1);
                        if (i == -1)
                        {
                            if (remaining.Length > 1)
                                array.Add(remaining.Substring(1));
                            remaining = string.Empty;
                        }
                        else
                        {
                            array.Add(remaining.Substring(1, i - 1));
                            remaining = remaining.Remove(0, i + 1);
                            if (remaining.Length > 0 && remaining[0] == ' ')
                                remaining = remaining.Remove(0, 1);
                        }
                    }
                    else
                    {
                        int i = remaining.IndexOf(' ', 0);
                        if (i == -1)
                        {
                            if (remaining.Length > 0)
                                array.Add(remaining);
                            remaining = string.Empty;
                        }
                        else
                        {
                            array.Add(remaining.Substring(0, i));
                            remaining = remaining.Remove(0, i + 1);
                        }
                    }
                }
                return array.ToArray();
            }
        }
    }
}

/*
 * Loads an XML address configuration from an embedded resource once, in the static constructor,
 * and answers questions about countries from it. It supplies country names for a picklist, the
 * captions for the city, state and postal fields, and the state or city choices for a country.
 * When a country has no node of its own, lookups fall back to a default node. Picklist entries are
 * wrapped in NameValue, so a combo box shows the name while callers read the value.
 */
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Xml;

namespace ObviRix.ManagementConsole
{
    public class AddressConfig
    {
        /// <summary>
        /// The document is parsed once and then only read, by every caller.
        /// </summary>
        private static readonly XmlDocument _config;

        static AddressConfig()
        {
            _config = new XmlDocument();
            string xml;
            // If the resource is missing, the stream is null and StreamReader throws. The type
            // initializer then fails, and every later use of the class throws
            // TypeInitializationException.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(global::T.U(42)))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    xml = reader.ReadToEnd();
                }
            }
            _config.LoadXml(xml);
        }

        public static void PopulateCountryPicklist(ComboBox cb)
        {
            PopulateCountryPicklist(cb, false);
        }

        public static void PopulateCountryPicklist(ComboBox cb, bool includeNullCountry)
        {
            cb.Items.Clear();
            // The optional extra entry goes first, so every configured country's index shifts by
            // one.
            if (includeNullCountry)
                cb.Items.Add(global::T.U(43));
            foreach (XmlNode node in _config.DocumentElement.SelectNodes(global::T.U(44)))
                cb.Items.Add(node.InnerText);
        }

        public static void GetConfigValues(string country, out string cityTitle, out string stateTitle, out string zipTitle)
        {
            XmlNode node = FindCountryNode(country);
            // If even the fallback node is missing, fixed default captions are used.
            if (node != null)
            {
                cityTitle = node.Attributes[global::T.U(45)].Value;
                stateTitle = node.Attributes[global::T.U(46)].Value;
                zipTitle = node.Attributes[global::T.U(47)].Value;
            }
            else
            {
                cityTitle = global::T.U(48);
                stateTitle = global::T.U(49);
                zipTitle = global::T.U(50);
            }
        }

        private static XmlNode FindCountryNode(string country)
        {
            // The country name is inserted into the XPath text. The country-specific node is tried
            // first, then the fallback query.
            return _config.DocumentElement.SelectSingleNode(global::T.U(51) + country + global::T.U(52))
                ?? _config.DocumentElement.SelectSingleNode(global::T.U(53));
        }

        public static void PopulateStatePicklist(string country, ComboBox cb)
        {
            PopulatePicklist(country, cb, global::T.U(56));
        }

        public static void PopulateCityPicklist(string country, ComboBox cb)
        {
            PopulatePicklist(country, cb, global::T.U(57));
        }

        private static void PopulatePicklist(string country, ComboBox cb, string elementName)
        {
            XmlNode countryNode = FindCountryNode(country);
            if (countryNode.ChildNodes.Count > 0)
            {
                // Children of both kinds are visited, but only those whose element name matches go
                // into the box. For example, a country with state and city children feeds states
                // to one picklist and cities to the other.
                foreach (XmlNode child in countryNode.ChildNodes)
                {
                    string name = child.Attributes[global::T.U(54)].Value;
                    string value = child.Attributes[global::T.U(55)].Value;
                    // An empty value attribute falls back to the name.
                    if (value == string.Empty)
                        value = name;
                    NameValue item = new NameValue(name, value);
                    if (child.Name == elementName)
                        cb.Items.Add(item);
                }
            }
        }

        public struct NameValue
        {
            private readonly string _name;
            private readonly string _value;

            public NameValue(string name, string value)
            {
                _name = name;
                _value = value;
            }

            public string Name
            {
                get { return _name; }
            }

            public string Value
            {
                // The name is also used when the value is null or empty.
                get { return !string.IsNullOrEmpty(_value) ? _value : _name; }
            }

            public override string ToString()
            {
                // Returning Name makes a ComboBox display the name while callers read Value.
                return Name;
            }
        }
    }
}

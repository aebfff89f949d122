using System;
using System.IO;
using System.Xml;

namespace DalviLin.Viewers
{
    public static class OutlineUtil
    {
        /// <summary>
        /// The letter a resource of the outline is stored and counted under: "S" for a lab (a node
        /// of type sim, or a sim file), "E" for an exam, "V" for a video and "T" for any other page.
        /// </summary>
        public static string GetResourceType(XmlNode node)
        {
            if (node.Attributes["type"] != null && String.Compare(node.Attributes["type"].Value, "sim", true) == 0)
                return "S";

            string href = node.Attributes["href"] != null ? node.Attributes["href"].Value : string.Empty;
            switch (Path.GetExtension(href).ToLower())
            {
                case ".exm":
                case ".dat": return "E";
                case ".sim":
                case ".sdf":
                case ".rdx": return "S";
                case ".wmv":
                case ".avi": return "V";
            }
            return "T";
        }
    }
}

/*
 * Parses a SAMI caption file into a list of start times and texts, and serves the caption for a
 * playback position. The constructor reads SYNC elements under BODY and converts the Start
 * milliseconds to seconds. ShowCaption keeps a cursor, current, and moves it forward or backward
 * from its last spot instead of searching from the start each time. Text joins every caption into
 * one string.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace DalviLin.Viewers
{
    public struct SAMI
    {
        readonly double start;
        readonly string description;

        public SAMI(double start, string description)
        {
            this.start = start;
            this.description = description;
        }

        public double Start
        {
            get { return start; }
        }

        public string Description
        {
            get { return description; }
        }
    }

    public class SAMIDocument
    {
        readonly List<SAMI> captions;
        readonly bool loaded;

        /// <summary>
        /// This is the index of the last caption served. It persists between ShowCaption calls, so
        /// nearby positions need only a short scan.
        /// </summary>
        int current = 0;

        public SAMIDocument(string fileName)
        {
            captions = new List<SAMI>();

            // If the file is missing, the caption list stays empty and Loaded stays false. A
            // malformed file makes doc.Load throw.
            if (File.Exists(fileName))
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities.
                doc.XmlResolver = null;
                doc.Load(fileName);

                if (doc.DocumentElement != null)
                {
                    loaded = true;

                    foreach (XmlNode child in doc.DocumentElement.ChildNodes)
                    {
                        // Only BODY elements directly under the root and SYNC elements directly
                        // under BODY are read; the name checks ignore case.
                        if (String.Compare(child.Name, "BODY", true) == 0)
                        {
                            foreach (XmlNode grandchild in child.ChildNodes)
                            {
                                if (String.Compare(grandchild.Name, "SYNC", true) == 0)
                                {
                                    string desc;
                                    // The description comes from the SYNC element's first child
                                    // node if it has one, or from the SYNC element itself if it is
                                    // empty.
                                    if (grandchild.ChildNodes.Count > 0)
                                        desc = CleanDescription(grandchild.ChildNodes[0]);
                                    else
                                        desc = CleanDescription(grandchild);

                                    // The Start value is taken as milliseconds. For example,
                                    // Start="2500" becomes 2.5 seconds. A missing Start gives 0.
                                    captions.Add(new SAMI(GetTime(grandchild, "Start"), desc));
                                }
                            }
                        }
                    }
                }
            }
        }

        static string CleanDescription(XmlNode node)
        {
            // Each "<BR />" in the XML is turned into a CRLF before the plain text is taken. This
            // changes the node in the loaded document.
            node.InnerXml = node.InnerXml.Replace("<BR />", "\r\n");
            return node.InnerText;
        }

        static double GetTime(XmlNode node, string attrib)
        {
            if (node.Attributes[attrib] == null)
                return 0;
            else
                return Convert.ToDouble(node.Attributes[attrib].Value) / 1000.0;

        }

        string ShowNextOrSame(double position, out int marker)
        {
            // The loop scans forward and keeps the last caption whose start is before the
            // position. For example, with starts 0, 2 and 5 and position 3, current ends at index
            // 1.
            for (int i = current; i < captions.Count; i++)
            {
                if (captions[i].Start < position)
                    current = i;
            }

            marker = current;
            return captions[current].Description;
        }

        string ShowCurOrPrev(double position, out int marker)
        {
            // The loop scans backward. It ends at the caption just before the lowest index (above
            // 0) whose start is at or after the position. For example, with starts 0, 2 and 5,
            // current 2 and position 1, it ends at 0.
            for (int i = current; i >= 0; i--)
            {
                if (captions[i].Start >= position && i > 0)
                    current = i - 1;
            }

            marker = current;
            return captions[current].Description;
        }

        public bool Loaded
        {
            get { return loaded; }
        }

        public string ShowCaption(double position, out int marker)
        {
            if (captions.Count == 0)
            {
                marker = current;
                return String.Empty;
            }

            // The scan direction depends on whether the position lies after the current caption's
            // start.
            if (captions[current].Start < position)
                return ShowNextOrSame(position, out marker);
            else
                return ShowCurOrPrev(position, out marker);
        }

        public string Text
        {
            get
            {
                string allCaptions = String.Empty;

                foreach (SAMI cap in captions)
                {
                    // Captions are joined with one space, or with two spaces after one that ends
                    // with a period. The final TrimStart with an empty array removes the leading
                    // whitespace.
                    if (allCaptions.EndsWith("."))
                        allCaptions = allCaptions.TrimEnd(' ') + "  " + cap.Description;
                    else
                        allCaptions = allCaptions.TrimEnd(' ') + " " + cap.Description;
                }

                return allCaptions.TrimStart(new char[] { });
            }
        }
    }
}

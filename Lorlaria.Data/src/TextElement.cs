/*
 * A question element holding flow-document text plus an optional image and the side it docks to.
 * IsEmpty looks inside the stored markup, so text that is only empty tags counts as empty.
 */
using System;
using System.Reflection;
using System.Windows.Controls;
using System.Xml;
using DalviLin.ExamEngine;
using XSimDb;

namespace Lorlaria.Data
{
    public class TextElement : ElementBase
    {
        private string _text;
        private string _imageFilename;
        /// <summary>
        /// Images dock below the text unless set otherwise.
        /// </summary>
        private Dock _imageDock = Dock.Bottom;

        public object GetFieldValue(FieldInfo fi)
        {
            return fi.GetValue(this);
        }
        public void SetFieldValue(FieldInfo fi, object value)
        {
            fi.SetValue(this, value);
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public bool IsEmpty
        {
            get
            {
                // Text is treated as XML: it is empty when null or empty, or when the root element
                // holds only whitespace, so the importer's "<P />" counts as empty.
                bool isEmpty = string.IsNullOrEmpty(Text);
                if (!isEmpty)
                {
                    var doc = new XmlDocument();
                    // With no resolver, parsing does not fetch external entities or DTDs.
                    doc.XmlResolver = null;
                    // Text that is not well-formed XML throws here instead of returning a value.
                    doc.LoadXml(Text);
                    isEmpty = string.IsNullOrEmpty(doc.DocumentElement.InnerText.Trim());
                }
                return isEmpty;
            }
        }
        public string ImageFilename
        {
            get { return _imageFilename; }
            set { _imageFilename = value; }
        }
        public Dock ImageDock
        {
            get
            {
                return _imageDock;
            }
            set
            {
                _imageDock = value;
            }
        }

    }
}

/*
 * Points at a question by its ID and records how that question is used and its weight. The
 * question is fetched on every read of Question: from the exam behind the referenced file when one
 * is set, otherwise from the database by the question's indexed ID. Usage and Weight raise change
 * notifications, and Usage also raises one for UsageString. The display strings are derived from
 * these values each time they are read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using DalviLin.ExamEngine;
using XSimDb;
using Path=System.IO.Path;

namespace Lorlaria.Data
{
    public class QuestionReference : NotifyPersistent
    {
        /// <summary>
        /// Marked as an indexed field, so references can be looked up by question ID.
        /// </summary>
        [IndexedField]
        private Guid _questionId;
        private QuestionUsage _usage;
        private float _weight = 1;

        /// <summary>
        /// Reads or writes a field of this instance by reflection; the FieldInfo must belong to
        /// this type or a base type.
        /// </summary>
        public object GetFieldValue(FieldInfo fi)
        {
            return fi.GetValue(this);
        }
        public void SetFieldValue(FieldInfo fi, object value)
        {
            fi.SetValue(this, value);
        }

        /// <summary>
        /// Stored as a Reference; File relies on conversions between Reference&lt;FileReference&gt;
        /// and FileReference in both directions.
        /// </summary>
        public Reference<FileReference> _file { get; set; }
        public FileReference File
        {
            get
            {
                return _file;
            }
            set
            {
                _file = value;
            }
        }

        public Guid QuestionId
        {
            get { return _questionId; }
            set { _questionId = value; }
        }
        public QuestionUsage Usage
        {
            get { return _usage; }
            // UsageString is also announced because it depends on Usage.
            set { 
                _usage = value;
                DoPropertyChanged("Usage");
                DoPropertyChanged("UsageString");
            }
        }
        public string UsageString
        {
            get
            {
                switch (Usage)
                {
                    case QuestionUsage.Always:
                        return "--All choices.--";
                    case QuestionUsage.AsNeeded:
                        return "--Choices as needed.--";
                    case QuestionUsage.Never:
                        return "--No choices.--";
                    default:
                        // Only the three declared usages have text; any other value cast to
                        // QuestionUsage throws here.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        public float Weight
        {
            get { return _weight; }
            set { 
                _weight = value;
                DoPropertyChanged("Weight");
            }
        }
        public QuestionBase Question
        {
            get
            {
                // A referenced file takes priority over the database, and a file whose Exam is
                // null throws instead of falling back to the database.
                if (File != null)
                {
                    if (File.Exam == null) throw new Exception("QuestionReference - Unable to load question from file " + File.Filename);
                    return File.Exam.LoadQuestion(QuestionId);
                }
                else
                {
                    if (Database != null)
                    {
                        List<Persistent> results = Database.LoadByIndexedField(typeof(QuestionBase), "_id", QuestionId);
                        // Only an unambiguous match is returned; zero or several matches give
                        // null.
                        if (results != null && results.Count == 1)
                        {
                            return (QuestionBase) results[0];
                        }
                    }
                    return null;
                }
            }
        }
        public string QuestionFileString
        {
            get
            {
                if (File != null) return "[" + Path.GetFileName(File.Filename) + "]";
                return string.Empty;
            }
        }
        public string QuestionNameString
        {
            get
            {
                QuestionBase question = Question;
                // Reads Question, so it can throw as Question does; a missing question or an empty
                // name both show "[No Name]".
                return question != null && !string.IsNullOrEmpty(question.Name) ? question.Name : "[No Name]";
            }
        }
    }
}

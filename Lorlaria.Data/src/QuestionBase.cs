/*
 * Base class for persistent exam questions. It holds an ID, a name, an objective link, an
 * explanation, references, an exhibit file list and an ordered collection of elements, and it
 * leaves scoring to subclasses through CalculateScore. ExportFlowAsText turns flow-document markup
 * into plain text by replacing a fixed set of tags with line breaks or with nothing. ExportAsText
 * writes the shared explanation, references and exhibit sections, and subclass exports call it
 * after writing their own content.
 */
using System;
using System.Reflection;

using XSimDb;

namespace Lorlaria.Data {
  public abstract class QuestionBase : Persistent {

    public object GetFieldValue (FieldInfo fi) {
      return fi.GetValue (this);
    }

    /// <summary>
    /// Only the References field has CRLF turned into LF, so "a\r\nb" is stored as "a\nb"; every
    /// other field is set unchanged.
    /// </summary>
    public void SetFieldValue (FieldInfo fi, object value) {
      // Keep encodings correct across LF/CRLF translations
      if (fi.Name == "References")
        fi.SetValue (this, value != null ? ((string) value).Replace ("\r\n", "\n") : null);
      else
        fi.SetValue (this, value);
    }

    [IndexedField]
    Guid _id;

    public Guid ID {
      get {
        return _id;
      }
      set {
        _id = value;
      }
    }

    [IndexedField]
    string _name;

    public string Name {
      get {
        return _name;
      }
      set {
        _name = value;
      }
    }

    Guid _objectiveId;

    public Guid ObjectiveId {
      get { return _objectiveId; }
      set {
        _objectiveId = value;
      }
    }

    [NonPersistent]
    internal string _importObjectiveHeader;

    [NonPersistent]
    internal string _importObjective;

    string _explanation;

    public string Explanation {
      get { return _explanation; }
      set { _explanation = value; }
    }

    string _references;

    public string References {
      get { return _references; }
      set { _references = value; }
    }

    string _exhibit;

    public string Exhibit {
      get { return _exhibit; }
      set { _exhibit = value; }
    }

    /// <summary>
    /// Each new question starts with a fresh random ID.
    /// </summary>
    protected QuestionBase () {
      this.ID = Guid.NewGuid ();
    }

    ReferenceCollection<ElementBase> _elements = new ReferenceCollection<ElementBase> ();

    public ReferenceCollection<ElementBase> Elements {
      get {
        return _elements;
      }
    }

    public abstract double CalculateScore (string answer);

    /// <summary>
    /// True when the question belongs to a database other than the current exam's; false when it
    /// has no database at all.
    /// </summary>
    public bool IsLinked {
      get {
        return Database != null && !Object.ReferenceEquals (Database, Exam.Current.Database);
      }
    }

    /// <summary>
    /// Only the listed tags are replaced, so any other markup, such as opening Paragraph tags,
    /// stays in the text.
    /// </summary>
    public static string ExportFlowAsText (string flow) {
      return flow
        .Replace ("<LineBreak/>", "\r\n")
        .Replace ("</Paragraph>", "\r\n")
        .Replace ("</p>", "\r\n")
        .Replace ("</Run>", "")
        .Replace ("</span>", "")
        .Replace ("<Run xml:lang=\"en-US\">", "")
        .Replace ("<span>", "")
        .Replace ("<span class=\"GramE\">", "");
    }

    public virtual void ExportAsText (System.IO.StreamWriter sw) {
      if (!Exam.IsEmptyFlowDocument (Explanation)) {
        sw.WriteLine (Strings.ExplanationLine);
        sw.WriteLine (ExportFlowAsText (Explanation));
      }
      // Each section is written only when it has content: a header line from Strings, then the
      // text.
      if (!Exam.IsEmptyFlowDocument (References)) {
        sw.WriteLine (Strings.ReferencesLine);
        sw.WriteLine (ExportFlowAsText (References));
      }
      if (!String.IsNullOrEmpty (Exhibit)) {
        sw.WriteLine (Strings.ExhibitLine);
        // Exhibit holds file names separated by '|', and each one goes on its own line;
        // "a.png|b.png" gives two lines.
        string[] fns = Exhibit.Split ('|');
        foreach (string fn in fns)
          sw.WriteLine (fn);
      }
    }

  }

}

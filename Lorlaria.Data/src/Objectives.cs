/*
 * Stores objectives in a SimDb database that is read from a file or a stream, and that Flush
 * writes back to the file. Objective is a persistent record with an indexed Guid key, a
 * description and a collection of child objectives. Objectives loads lazily: Items fills a cached
 * array on first read, Reload and Clear drop that cache, and SaveObjective and LoadObjective go
 * straight to the database. Dispose releases the database and sets it to null.
 */
using System;
using System.IO;
using System.Collections.Generic;

using XSimDb;
using System.Reflection;

namespace Lorlaria.Data {
  public class Objective : Persistent
  {
    /// <summary>
    /// A parameterless construction gets a fresh random Guid as its ID.
    /// </summary>
    public Objective () : this (Guid.NewGuid ()) { }
    public Objective (Guid id) {
      this.ID = id;
    }

    public object GetFieldValue (FieldInfo fi) {
      return fi.GetValue (this);
    }

    public void SetFieldValue (FieldInfo fi, object value) {
      fi.SetValue (this, value);
    }

    /// <summary>
    /// Indexed so that LoadObjective can query it by the field name "_id".
    /// </summary>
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

    string _description;

    public string Description {
      get { return _description; }
      set { _description = value; }
    }

    /// <summary>
    /// Child objectives. Items lists only objectives whose Owner is null.
    /// </summary>
    public ReferenceCollection<Objective> Items = new ReferenceCollection<Objective> ();

    public override string ToString () {
      return this.Description;
    }
  }

  public class Objectives {

    SimDb _db;

    readonly string _filename;
    Objective[] _items;

    public EventHandler Flushed;

    /// <summary>
    /// A missing file gives an empty database; Flush creates the file later.
    /// </summary>
    public Objectives (string filename) {
      _filename = filename;
      if (File.Exists (filename)) {
        using (FileStream fileStream = new FileStream (filename, FileMode.Open, FileAccess.Read)) {
          _db = new SimDb (fileStream, false, false);
        }
      } else
        _db = new SimDb ();
    }

    /// <summary>
    /// A null stream gives an empty database. No filename is kept, so Flush writes nothing but
    /// still raises Flushed.
    /// </summary>
    public Objectives (Stream stream) {
      _db = stream != null
        ? new SimDb (stream, false, false)
        : new SimDb ();
    }

    ~Objectives () {
      Dispose ();
    }

    public Objective[] Items {
      get {
        InitItems ();
        return _items;
      }
    }

    public void Clear () {
      _items = null;
      _db = new SimDb ();
    }

    /// <summary>
    /// Load objectives from the database.
    /// </summary>
    void InitItems () {
      if (_items == null) {
        List<Objective> items = new List<Objective> ();

        List<Persistent> importObjectives = _db.LoadByType (typeof (Objective));
        foreach (Objective obj in importObjectives) {
          // Only handle top-level objectives
          if (obj.Owner != null)
            continue;
          // Put the objective in the list
          items.Add (obj);
        }

        // Store the objectives
        _items = items.ToArray ();
      }
    }

    /// <summary>
    /// Reload objectives out of the database.
    /// </summary>
    public void Reload () {
      _items = null;
      this.InitItems ();
    }

    /// <summary>
    /// Write objectives to disk.
    /// </summary>
    public void Flush () {
      // Writes only when a filename was given and the database is still there; FileMode.Create
      // replaces any existing file.
      if (_db != null && _filename != null) {
        // Write the database
        using (FileStream fileStream = new FileStream (_filename, FileMode.Create)) {
          _db.SaveDb (fileStream);
        }
      }
      // Fire flushed event
      if (Flushed != null)
        Flushed (this, new EventArgs ());
    }

    /// <summary>
    /// Cleanup any unmanaged objects.
    /// </summary>
    public void Dispose () {
      // Cleanup the database
      if (_db != null) {
        _db.Dispose ();
        _db = null;
        // Finalization is suppressed only once the database has been released.
        GC.SuppressFinalize (this);
      }
    }

    public void SaveObjective (Objective o) {
      _db.Save (o);
    }

    public Objective LoadObjective (Guid objectiveId) {
      // Returns the first objective whose indexed _id matches, or null when none does.
      List<Persistent> objectives = _db.LoadByIndexedField (typeof (Objective), "_id", objectiveId);
      if (objectives != null && objectives.Count > 0)
        return objectives[0] as Objective;
      return null;
    }

  }


}

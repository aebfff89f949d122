using System;
using System.Collections.Generic;
using System.Reflection;

namespace XSimDb
{
  /// <summary>
  /// Base for stored objects: tracks owner and owned objects, and supports cloning for editing and
  /// merging back. Fields are walked by reflection, so the bookkeeping names in the switches below
  /// must match the declarations here.
  /// </summary>
  public class Persistent : IID, IPersistent
  {

    [NonPersistentAttribute]
    internal List<Persistent> _ownedObjectsInMemory = new List<Persistent>();

    [NonPersistentAttribute]
    Reference<Persistent> _owner;

    [NonPersistentAttribute]
    internal List<Persistent> _clonePool;

    [NonPersistent]
    internal Persistent _cloneSource;

    public class MergeException : Exception
    {
      public MergeException(string message) : base(message) { }
    }

    #region Constructor

    public Persistent()
    {
    }

    public Persistent(Persistent owner)
    {
      Owner = owner;
    }
    #endregion

    #region Public
    [NonPersistent()]
    private SimDb _database = null;

    public SimDb Database
    {
      get
      {
        return _database;
      }
    }

    /// <summary>
    /// The setter goes through virtual SetIsDeleted so derived types can react.
    /// </summary>
    internal bool InternalIsDeleted {
      get {
        return _isDeleted;
      }
      set {
        SetIsDeleted(value);
      }
    }

    /// <summary>
    /// Determines the object that owns this one. This parameter must be non-null
    /// when calling save on the object. Setting this propery will also initialize
    /// internal state in the owner parameter.
    /// </summary>
    public Persistent Owner
    {
      get
      {
        return (Persistent)_owner;
      }
      set
      {
        // Setting the same owner again returns early, so the owner's list gets no duplicate.
        // Otherwise this object leaves the old owner's list first.
        if ((_owner != null) && (_owner.Value != null))
        {
          if (_owner.Value == value) return;
          _owner.Value._ownedObjectsInMemory.Remove(this);
        }
        Persistent ownerToSet = value;
        // The owner always resolves to the original at the end of the clone chain, so a clone is
        // never registered as an owner.
        if (ownerToSet != null)
        {
          while (ownerToSet.IsClone) ownerToSet = ownerToSet._cloneSource;
        }
        _owner = (Reference<Persistent>)ownerToSet;
        if ((_owner != null) && (_owner.Value != null)) _owner.Value._ownedObjectsInMemory.Add(this);
      }
    }

    /// <summary>
    /// Returns true if the save method has not yet been called on the current object.
    /// </summary>
    public bool IsNew
    {
      get
      {
        // PersistentId stays null until it is assigned through SetId.
        return PersistentId == null;
      }
    }

    /// <summary>
    /// If IsClone is true this property may be used to retrieve the "parent" clone
    /// that was cloned from the current object.
    /// </summary>
    [SuppressCapture]
    public Persistent CloneSource
    {
      get
      {
        return _cloneSource;
      }
    }

    /// <summary>
    /// Returns true iff the current object was created as a clone of another object.
    /// Clones may not be saved. Clones can be merged back into the original object
    /// they were cloned from.
    /// </summary>
    public bool IsClone
    {
      get
      {
        return _cloneSource != null;
      }
    }

    protected string GetFieldValueErrorString
    {
      get
      {
        return "attempt to get field value from " + GetType() + " object that is not YET a member of an overall persistent hierarchy";
      }
    }

    [NonPersistent]
    int? _persistentId;

    public int? PersistentId
    {
      get
      {
        return _persistentId;
      }
    }

    [NonPersistent]
    bool _isDeleted;

    public bool IsDeleted {
      get {
        return InternalIsDeleted;
      }
    }


    /// <summary>
    /// Returns the current object. A pass through method to help deal with persistent references.
    /// </summary>
    public Persistent PersistentValue
    {
      get
      {
        return this;
      }
    }

    /// <summary>
    /// Returns references owned by the current object.
    /// </summary>
    /// <returns></returns>
    public FauxRefCollection GetOwnedObjects()
    {
      // Snapshot of the owned objects now in memory; later ownership changes do not alter it.
      FauxRefCollection result = new FauxRefCollection();
      foreach (Persistent ownedPersistent in _ownedObjectsInMemory) {
        result.SafeAdd(ownedPersistent);
      }
      return result;
    }

    protected virtual void SetIsDeleted(bool value) {
      _isDeleted = value;
    }

    internal void SetId(int? value) { _persistentId = value; }

    public event PersistentEventHandler Saved; 
    
    internal void OnSaved(PersistentEventArgs args) {
      if (null != Saved) Saved(this, args);
    }

    public event PersistentEventHandler Deleted;
    public void OnDeleted(PersistentEventArgs args) {
      if (null != Deleted) Deleted(this, args);
    }

    /// <summary>
    /// Called by reference members after loading the Persistent. Sometimes useful for
    /// non-persistent members (usually references).
    /// </summary>
    public virtual void DoPostLoadInitialization(SimDb database)
    {
    }

    /// <summary>
    /// This is called by the SimDb db just before loading a persistent from disk, or when
    /// saving a new persistent to disk.
    /// </summary>
    /// <param name="database"></param>
    internal void SetDatabase(SimDb database)
    {
      _database = database;
    }
    #endregion

    #region Helper Methods For Derived Types
    /// <summary>
    /// Compares persistent objects by id, or else by identity and clone source.
    /// </summary>
    /// <param name="obj">The object to compare to.</param>
    /// <returns></returns>
    public override bool Equals(object obj)
    {
      // When both objects have ids, they are equal exactly when the ids match, even as different
      // instances. Otherwise equality means identity, one being the other's clone source, or both
      // sharing a clone source. Without ids, a clone of a clone does not equal the original.
      if (obj is Persistent)
      {
        bool result;
        if (PersistentId != null && (obj as Persistent).PersistentId != null) return PersistentId.Value == (obj as Persistent).PersistentId.Value;
        result = object.ReferenceEquals(this, obj);
        if (!result && (_cloneSource != null)) result = object.ReferenceEquals(_cloneSource, obj);
        if (!result && ((obj as Persistent)._cloneSource != null)) result = object.ReferenceEquals(this, (obj as Persistent)._cloneSource);
        if (!result && (_cloneSource != null) && ((obj as Persistent)._cloneSource != null)) result = object.ReferenceEquals(_cloneSource, (obj as Persistent)._cloneSource);
        return result;
      }
      else return false;
    }

    /// <summary>
    /// Copies the fields declared on type, then recurses into the base type, because GetFields does
    /// not return private fields declared on base classes. Delegate fields are skipped, so event
    /// subscribers stay on the original.
    /// </summary>
    void ApplyClonedFields(Persistent target, Type type) {
      FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
      foreach (FieldInfo fi in fields) {
        if (fi.FieldType.IsSubclassOf(typeof(Delegate))) {
        }
        else {
          switch (fi.Name) {
            case "_ownedObjectsInMemory":
            case "_clonePool":
            case "_cloneSource":
              break;
            default:
              // Reference<> fields other than the owner become clone-aware references tied to the
              // target's pool.
              if ((fi.FieldType.IsGenericType) && (fi.FieldType.GetGenericTypeDefinition() == typeof(Reference<>))) {
                object objValue = GetInstanceFieldValue(this, fi);

                if (objValue == null) SetInstanceFieldValue(target, fi, null);
                else {
                  // The owner is not cloned; the clone refers to the same owner object.
                  if (fi.Name == "_owner") {
                    if (((IReference)objValue).PersistentValue == null) SetInstanceFieldValue(target, fi, null);
                    else SetInstanceFieldValue(target, fi, (objValue as ICloneReference).WrapPersistent(((IReference)objValue).PersistentValue));
                  } else SetInstanceFieldValue(target, fi, (objValue as ICloneReference).MakeClonableInstance(target._clonePool));
                }
              }
              else if ((fi.FieldType.IsGenericType) && (fi.FieldType.GetGenericTypeDefinition() == typeof(ReferenceCollection<>))) {
                object objValue = GetInstanceFieldValue(this, fi);
                if (objValue == null) SetInstanceFieldValue(target, fi, null);
                else SetInstanceFieldValue(target, fi, (objValue as ICloneReferenceCollection).MakeClonableInstance(target._clonePool));
              }
              else SetInstanceFieldValue(target, fi, GetInstanceFieldValue(this, fi));
              break;
          }
        }
      }
      if (type != typeof(Persistent)) ApplyClonedFields(target, type.BaseType);
    }

    /// <summary>
    /// Needs a public parameterless constructor. The pool is created before fields are copied,
    /// because reference fields are built against target._clonePool. The owned list is a new list
    /// of the same original objects.
    /// </summary>
    public object Clone() {
      Type type = GetType();
      Persistent target = (Persistent)type.GetConstructor(Type.EmptyTypes).Invoke(null);
      target._clonePool = new List<Persistent> { target };
      ApplyClonedFields(target, type);
      target._ownedObjectsInMemory = new List<Persistent>();
      foreach(Persistent ownee in _ownedObjectsInMemory) target._ownedObjectsInMemory.Add(ownee);
      target._cloneSource = this;
      return target;
    }

    /// <summary>
    /// Copies only plain value fields from this to target. Id, deletion state, owner, clone
    /// bookkeeping and all Reference&lt;&gt; and ReferenceCollection&lt;&gt; fields are left alone.
    /// The walk uses target's type, so this must be that type or derived from it.
    /// </summary>
    public void ShallowFieldCopy(Persistent target) {
      ShallowFieldCopy(target, target.GetType());
    }

    void ShallowFieldCopy(Persistent target, Type type) {
      FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
      foreach (FieldInfo fi in fields) {
        if (fi.FieldType.IsSubclassOf(typeof(Delegate))) {
        }
        else {
          switch (fi.Name) {
            case "_ownedObjectsInMemory":
            case "_clonePool":
            case "_cloneSource":
            case "_owner":
            case "_persistentId":
            case "_isDeleted":
              break;
            default:
              if ((fi.FieldType.IsGenericType) && (fi.FieldType.GetGenericTypeDefinition() == typeof(Reference<>)))
              {
                break;
              }
              if ((fi.FieldType.IsGenericType) && (fi.FieldType.GetGenericTypeDefinition() == typeof(ReferenceCollection<>)))
              {
                break;
              }
              SetInstanceFieldValue(target, fi, GetInstanceFieldValue(this, fi));
              break;
          }
        }
      }
      if (type != typeof(Persistent)) ShallowFieldCopy(target, type.BaseType);
    }

    /// <summary>
    /// Use this method to make a clone that will work with the Merge eventually called on this clone.
    /// </summary>
    /// <param name="clonePool"></param>
    /// <returns></returns>
    public object Clone(List<Persistent> clonePool) {
      Persistent result = (Persistent)Clone();
      if (clonePool != null) {
        result._clonePool = clonePool;
        result._clonePool.Add(result);
        foreach (Persistent member in clonePool) member.FixClonePoolReferences();
      }
      return result;
    }

    public void Merge(Persistent clone)
    {
      Merge(clone, null);
    }

    /// <summary>
    /// Only a direct clone of this object is accepted. Null or empty fieldsToMerge merges every
    /// field. A dotted name selects fields of a referenced object. With "_target._name", only
    /// _target is visited here and only _name is merged into its referent. Plain "_target" merges
    /// all of the referent's fields.
    /// </summary>
    public void Merge(Persistent clone, params string[] fieldsToMerge)
    {
      Dictionary<Persistent, bool> mergedClones = new Dictionary<Persistent, bool>();
      if (!object.ReferenceEquals(this, clone._cloneSource)) throw new MergeException("attempting to merge parameter clone that's wasn't cloned from this object");
      Type type = this.GetType();
      Dictionary<string, bool> mergeFields = new Dictionary<string, bool>();
      if (fieldsToMerge != null) foreach (string s in fieldsToMerge) mergeFields[s] = true;
      MergeFields(clone, mergeFields, type, mergedClones);
    }

    /// <summary>
    /// Builds the field filter for the referenced object. The filter is empty, meaning all fields,
    /// when the containing field itself was named or when no filter was given.
    /// </summary>
    static void MergeSubFields(string containingField, Dictionary<string, bool> parentMergeFields, Persistent target, IPersistent clone, Dictionary<Persistent, bool> mergedClones) {
      // Always include all contained fields if a containing field is specified.
      Dictionary<string, bool> targetMergeFields = new Dictionary<string, bool>();
      if (!parentMergeFields.ContainsKey(containingField)) {
        foreach (string key in parentMergeFields.Keys) {
          if (key.StartsWith(containingField + ".")) targetMergeFields[key.Substring(containingField.Length + 1)] = true;
        }
      }


      target.MergeFields(clone.PersistentValue, targetMergeFields, target.GetType(), mergedClones);
    }

    void MergeFields(Persistent clone, Dictionary<string, bool> mergeFields, Type type, Dictionary<Persistent, bool> mergedClones) {
      // Don't merge the same object twice.
      if ((clone.GetType() == type) && mergedClones.ContainsKey(clone)) return;
      // The visited check applies only at the most derived type, because the base-type recursion
      // passes the same clone again and must go on. The set also stops cycles between objects that
      // refer to each other.
      mergedClones[clone] = true;

      FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
      foreach (FieldInfo fi in fields) {
        if (fi.FieldType.IsSubclassOf(typeof(Delegate))) {
        }
        else {
          switch (fi.Name) {
            case "_ownedObjectsInMemory":
            case "_clonePool":
            case "_cloneSource":
              break;
            default:
              // With a filter, a field is skipped unless it is named or is the first part of a
              // dotted name.
              if (mergeFields.Count > 0 && !mergeFields.ContainsKey(fi.Name)) {
                bool keepProcessing = false;
                foreach (string s in mergeFields.Keys) {
                  if (s.StartsWith(fi.Name + ".")) {
                    keepProcessing = true;
                    break;
                  }
                }
                if (!keepProcessing) {
                  continue;
                }

              }


              // Fields that are neither kind of reference, including the id and deletion flag,
              // take the clone's value as is.
              if ((fi.FieldType.IsGenericType) && (fi.FieldType.GetGenericTypeDefinition() == typeof(Reference<>)))
              {
                object objValueThis = GetInstanceFieldValue(this, fi);
                object objValueClone = GetInstanceFieldValue(clone, fi);
                bool handled = true;
                // When both sides hold a reference, the reference itself is kept if the clone side
                // points at the same object (never read on the clone), at a clone of it, or at
                // nothing. The referent's fields are merged only if it points at a clone of it.
                if ((objValueThis != null) && (objValueClone != null)) {
                  handled = false;
                  Persistent thisInvalue = (objValueThis as IReference).PersistentValue;
                  if ((thisInvalue != null) && (objValueClone as ICloneReference).IsClonedReferenceOf(thisInvalue)) MergeSubFields(fi.Name, mergeFields, thisInvalue, (objValueClone as IReference).PersistentValue, mergedClones);
                  else if ((thisInvalue != null) && !(objValueClone as ICloneReference).EquivalentReference(thisInvalue) && ((objValueClone as IReference).PersistentValue != null)) handled = true;
                }
                // A null on the clone side clears this side. A reference to a clone is taken as is
                // when this object is itself a clone. Otherwise each clone in the chain is merged
                // into its source, and this side ends up referring to the original.
                if (handled) {
                  if (objValueClone != null) {
                    if ((objValueClone as ICloneReference).IsClonedReference()) {
                      if (IsClone) SetInstanceFieldValue(this, fi, objValueClone);
                      else {
                        Persistent p = (objValueClone as IReference).PersistentValue;
                        Persistent lastP;
                        do {
                          lastP = p;
                          p = p._cloneSource;
                          MergeSubFields(fi.Name, mergeFields, p, lastP, mergedClones);
                        } while (p.IsClone);
                        SetInstanceFieldValue(this, fi, (objValueClone as ICloneReference).WrapPersistent(p));
                      }
                    }
                    else SetInstanceFieldValue(this, fi, objValueClone);
                  }
                  else SetInstanceFieldValue(this, fi, null);
                }
              }
              else if ((fi.FieldType.IsGenericType) && (fi.FieldType.GetGenericTypeDefinition() == typeof(ReferenceCollection<>)))
              {
                IReferenceCollection objValueThis = GetInstanceFieldValue(this, fi) as IReferenceCollection;
                IReferenceCollection objValueClone = GetInstanceFieldValue(clone, fi) as IReferenceCollection;
                // The collection is rebuilt in the clone's order. An item that is a clone of a
                // current member is merged into that member, and the member is kept. Other items
                // are resolved like single references. A null collection here is left untouched; a
                // null clone collection empties it.
                if (objValueThis != null) {
                  List<Persistent> tempList = new List<Persistent>();
                  foreach (Persistent obj in objValueThis) {
                    tempList.Add(obj);
                  }
                  objValueThis.Clear();
                  if (objValueClone != null) foreach (Persistent cloneObj in objValueClone) {
                    bool added = false;
                    if (cloneObj.IsClone) {
                      foreach (Persistent tempObj in tempList) {
                        if (object.ReferenceEquals(cloneObj._cloneSource, tempObj)) {
                          MergeSubFields(fi.Name, mergeFields, tempObj, cloneObj, mergedClones);
                          objValueThis.SafeAdd(tempObj);
                          added = true;
                          break;
                        }
                      }
                    }
                    if (!added) {
                      if (IsClone) objValueThis.SafeAdd(cloneObj);
                      else {
                        Persistent p = cloneObj;
                        if (p.IsClone) {
                          Persistent lastP;
                          do {
                            lastP = p;
                            p = p._cloneSource;
                            MergeSubFields(fi.Name, mergeFields, p, lastP, mergedClones);
                          } while (p.IsClone);
                        }
                        objValueThis.SafeAdd(p);
                      }
                    }
                  }
                }
              }
              else SetInstanceFieldValue(this, fi, GetInstanceFieldValue(clone, fi));
              break;
          }
        }
      }
      // Same base-type walk as ApplyClonedFields.
      if (type != typeof(Persistent)) MergeFields(clone, mergeFields, type.BaseType, mergedClones);
    }

    /// <summary>
    /// Stops before Persistent, so _owner is never redirected. A Reference&lt;&gt; field equivalent
    /// to a pool member, or to that member's clone source, is pointed at the member. If several
    /// members match, the last one in the pool wins.
    /// </summary>
    internal void FixClonePoolReferences() {
      Type type = GetType();
      while (type != typeof(Persistent))
      {
        FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        foreach (FieldInfo fi in fields) {
          if ((fi.FieldType.IsGenericType) && (fi.FieldType.GetGenericTypeDefinition() == typeof(Reference<>))) {
            ICloneReference objValue = (ICloneReference)GetInstanceFieldValue(this, fi);
            if (objValue != null) foreach (Persistent clone in _clonePool) {
                if (objValue.EquivalentReference(clone) || ((clone._cloneSource != null) && objValue.EquivalentReference(clone._cloneSource))) SetInstanceFieldValue(this, fi, objValue.WrapPersistent(clone));
              }
          }
        }
        type = type.BaseType;
      }
    }

    public override int GetHashCode() {
      // Follows Equals: the id where there is one, else the first clone source that has one, else
      // the original at the end of the clone chain.
      Persistent p = this;
      while (p.PersistentId == null && p._cloneSource != null) p = p._cloneSource;
      return p.PersistentId != null ? p.PersistentId.Value.GetHashCode() : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p);
    }

    /// <summary>
    /// Use to get a field value without being aware of the field offset.
    /// </summary>
    /// <param name="instance"></param>
    /// <param name="fi"></param>
    /// <returns></returns>
    public object GetInstanceFieldValue(object instance, FieldInfo fi)
    {
      // Calls the public GetFieldValue found on the field's declaring type. A null instance or
      // field gives null. Exceptions from the call arrive wrapped in TargetInvocationException.
      if (instance != null && (fi != null)) return fi.DeclaringType.GetMethod("GetFieldValue", BindingFlags.Instance | BindingFlags.Public).Invoke(instance, new object[] { fi });
      else return null;
    }

    /// <summary>
    /// Use to set a field value without being aware of the field offset.
    /// </summary>
    /// <param name="instance"></param>
    /// <param name="fi"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public object SetInstanceFieldValue(object instance, FieldInfo fi, object value)
    {
      // Same routing as GetInstanceFieldValue, through SetFieldValue.
      if (instance != null && (fi != null)) return fi.DeclaringType.GetMethod("SetFieldValue", BindingFlags.Instance | BindingFlags.Public).Invoke(instance, new object[] { fi, value });
      else return null;
    }

    /// <summary>
    /// Use to get a field value while attempting to safely handle an exception that may occur if the current object has not yet been saved to a database.
    /// </summary>
    /// <param name="fi"></param>
    /// <returns></returns>
    public object GetFieldValue(FieldInfo fi)
    {
      try
      {
        return fi.GetValue(this);
      }
      catch (System.FieldAccessException e)
      {
        // Only the message of the FieldAccessException is kept in the new exception.
        throw new Exception(GetFieldValueErrorString + ": " + e.Message);
      }
    }

    /// <summary>
    /// Use to set a field value while attempting to safely handle an exception that may occur if the current object has not yet been saved to a database.
    /// </summary>
    /// <param name="fi"></param>
    /// <param name="value"></param>
    public void SetFieldValue(FieldInfo fi, object value)
    {
      fi.SetValue(this, value);
    }
    #endregion

  }
}

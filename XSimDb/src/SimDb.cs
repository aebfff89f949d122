/*
 * Opens, holds and saves an object database made of a version number, a type table and an object
 * graph. The constructors fix the on-disk version once, 4 when useNewestPersistence is set and 2
 * otherwise, and pass it to the PersistentManager; SaveDb writes that same number. LoadDb reads
 * the version, then the types through TypeManager, then the graph through PersistentManager, and
 * may keep the reader open for later loading. Most remaining methods forward to the
 * PersistentManager. A lazily created shared instance, Current, is built from the static
 * BaseDataStream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Threading;

namespace XSimDb
{
    // Note: Version 3 changed the way indexed fields are stored, so versions 1 and 2 can read
    //       version 3, but version 3 cannot read versions 1 and 2.
    // Version 4 added cloning
    public class SimDb : IDisposable
    {
        /// <summary>
        /// Highest version this code can read; LoadDb rejects anything greater.
        /// </summary>
        public const int _currentVersion = 4;
        /// <summary>
        /// Version written when useNewestPersistence is false.
        /// </summary>
        public const int _safeVersion = 2;
        private static SimDb _current;
        private readonly bool _useNewestPersistence;
        private PersistentManager _persManager;
        /// <summary>
        /// Kept open after loading only when the caller allowed the stream to be kept; Dispose
        /// closes it.
        /// </summary>
        private BinaryReader _reader;
        private TypeManager _typeManager;
        private BinaryWriter _writer;
        private PersistentSavedHandler _persistentSaved;

        #region Constructors

        public SimDb(): this(false)
        {
        }

        public SimDb(bool scrambleStrings)
            : this(scrambleStrings, false)
        {
        }

        public SimDb(bool scrambleStrings, bool useNewestPersistence)
        {
            _useNewestPersistence = useNewestPersistence;
            _typeManager = new TypeManager();
            // SaveDb derives the version it writes from the same flag, so the two stay in step.
            _persManager = new PersistentManager(this, scrambleStrings, useNewestPersistence ? _currentVersion : _safeVersion);
        }

        /// <summary>
        /// Loads with string scrambling and newest persistence both off, so this instance saves as
        /// version 2.
        /// </summary>
        public SimDb(Stream stream, bool canKeepStream) : this()
        {
            LoadDb(stream, canKeepStream);
        }

        public SimDb(Stream stream, bool canKeepStream, bool scrambleStrings)
            : this(scrambleStrings)
        {
            LoadDb(stream, canKeepStream);
        }
        #endregion

        #region Managers

        internal TypeManager TypeManager
        {
            get { return _typeManager; }
        }

        internal PersistentManager PersistentManager
        {
            get { return _persManager; }
        }
        #endregion

        #region Current

        private static Stream _baseDataStream;

        /// <summary>
        /// This stream is used by LoadBaseData to construct the initial content of the database.
        /// </summary>
        public static Stream BaseDataStream
        {
            get => _baseDataStream;
            set => _baseDataStream = value;
        }

        public static SimDb Current
        {
            get
            {
                // The null check and the creation run under one lock on the SimDb type, so
                // concurrent first readers build a single instance.
                lock (typeof(SimDb))
                {
                    if (_current == null)
                        _current = LoadBaseData(false);
                }
                return _current;
            }
            set
            {
                lock (typeof(SimDb))
                {
                    _current = value;
                }
            }
        }
        #endregion

        #region Changes
        public bool TrackChanges
        {
            get { return _persManager.TrackChanges; }
            set { _persManager.TrackChanges = value; }
        }

        public Dictionary<int, bool> ChangedIds
        {
            get { return _persManager.ChangedIds; }
        }
        #endregion

        #region Interface
        public void Dispose()
        {
            // Each reference is cleared after use, so a second Dispose finds nulls and does
            // nothing more.
            if (_typeManager != null) _typeManager.ClearTypes();
            _typeManager = null;
            if (_persManager != null) _persManager.ClearCache();
            _persManager = null;
            if (_reader != null)
            {
                _reader.Close();
                _reader = null;
            }
        }
        public static SimDb LoadBaseData(bool duplicateStream)
        {
            // Base data is always opened with newest persistence, so a database saved from it
            // writes version 4.
            SimDb simDb = new SimDb(false, true);
            if (BaseDataStream != null)
            {
                if (duplicateStream)
                {
                    // Copies the base stream into a private MemoryStream in 1024-byte chunks so
                    // this database does not share the base stream's position; a 3000-byte stream
                    // copies as 1024, 1024 and 952.
                    MemoryStream duplicate = new MemoryStream((int)BaseDataStream.Length);
                    BaseDataStream.Position = 0;
                    byte[] tempBuff = new byte[1024];
                    while (BaseDataStream.Position < BaseDataStream.Length)
                    {
                        int count = (int)((BaseDataStream.Length - BaseDataStream.Position) >= 1024 ? 1024 : (BaseDataStream.Length - BaseDataStream.Position));
                        BaseDataStream.Read(tempBuff, 0, count);
                        duplicate.Write(tempBuff, 0, count);
                    }
                    // The copy is left positioned at its end; LoadDb rewinds it to 0 before
                    // reading.
                    simDb.LoadDb(duplicate, true);
                }
                else
                    simDb.LoadDb(BaseDataStream, true);
            }

            return simDb;
        }
        #endregion

        #region Load & Save
        public event PersistentSavedHandler PersistentSaved
        {
            add
            {
                PersistentSavedHandler oldHandler;
                PersistentSavedHandler currentHandler = _persistentSaved;
                do
                {
                    oldHandler = currentHandler;
                    PersistentSavedHandler newHandler = (PersistentSavedHandler)Delegate.Combine(oldHandler, value);
                    // Stores the combined delegate only if the field still holds the one it was
                    // built from, retrying on the newer value if another thread subscribed or
                    // unsubscribed in between.
                    currentHandler = Interlocked.CompareExchange(ref _persistentSaved, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
            remove
            {
                PersistentSavedHandler oldHandler;
                PersistentSavedHandler currentHandler = _persistentSaved;
                do
                {
                    oldHandler = currentHandler;
                    PersistentSavedHandler newHandler = (PersistentSavedHandler)Delegate.Remove(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _persistentSaved, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
        }

        private void LoadDb(Stream s, bool canKeepStream)
        {
            // A stream shorter than four bytes cannot hold the Int32 version header, so nothing is
            // loaded and the database stays empty; the stream is still disposed below unless it
            // may be kept.
            if (s.Length >= 4)
            {
                // Position should be at 0, but let's just make sure.
                if (s.Position > 0)
                    s.Position = 0;

                _reader = new BinaryReader(s);
                int version = _reader.ReadInt32();
                // Older versions are accepted and passed on so the type and graph readers can
                // handle their layouts.
                if (version > _currentVersion)
                    throw new Exception("This database is from a newer version of the software and cannot be loaded.");

                Dictionary<int, TypeInfo> typeInfo = _typeManager.Load(_reader, version);
                // Types are read first because the graph loader receives the type table they
                // produce.
                _persManager.LoadGraph(version, _reader, canKeepStream, typeInfo);
                if (!canKeepStream)
                {
                    _reader.Close();
                    _reader = null;
                }
            }
            if (!canKeepStream)
                s.Dispose();
        }

        public void SaveDb(Stream s)
        {
            // Writes the version header, then the type table, then the graph, the same order
            // LoadDb reads them.
            _writer = new BinaryWriter(s);
            _writer.Write(_useNewestPersistence ? _currentVersion : _safeVersion);

            _persManager.InitializeTypes();

            _typeManager.SaveTypes(_writer, _useNewestPersistence ? _currentVersion : _safeVersion);

            _persManager.SaveGraph(_writer);
        }

        public void Save(Persistent persistentObj)
        {
            _persManager.Save(persistentObj);
        }

        public void Save(Persistent persistentObj, RecurseStyle recurseStyle)
        {
            _persManager.Save(persistentObj, recurseStyle);
        }

        public void Save(params Persistent[] persistentObjs)
        {
            _persManager.Save(persistentObjs);
        }

        public Persistent Load(int id)
        {
            return _persManager.Load(id);
        }

        public List<Persistent> LoadByType(Type type)
        {
            return _persManager.LoadByType(type);
        }
        public List<Persistent> LoadByIndexedField(Type type, string fieldName, object fieldValue)
        {
            return _persManager.LoadByIndexedField(type, fieldName, fieldValue);
        }
        public List<Persistent> LoadByType(Type type, bool allowDescendants)
        {
            return _persManager.LoadByType( type , allowDescendants );
        }

        public void FillListByType(Type type, IList list)
        {
            _persManager.FillListByType(type, false, list);
        }

        public void FillListByType(Type type, bool allowDescendants, IList list)
        {
            _persManager.FillListByType(type, allowDescendants, list);
        }
        public void Delete(Persistent persistentObj)
        {
            _persManager.Delete(persistentObj);
        }
        #endregion

        public static void ClearCurrent()
        {
            // Disposes the shared instance; the next read of Current builds a fresh one from
            // BaseDataStream.
            if (_current != null)
            {
                _current.Dispose();
                _current = null;
            }
        }

        #region Other Stuff

        public IList<Persistent> LoadByOwner(Persistent owner)
        {
            return _persManager.LoadByOwner(owner);
        }

        public static void ExtractInitialConditions(string packagePath, string icFilename, string tempDataFilename)
        {
            throw new NotImplementedException("Starts & Stops not supported in Welvavik. Is this code still used?");
        }



        public void AddOwnersToChangedIds(Dictionary<int, bool> changedIds)
        {
            _persManager.AddOwnersToChangedIds(changedIds);

        }

        public IEnumerable<Persistent> GetRootObjects()
        {
            return _persManager.GetRootObjects();
        }
        #endregion


        internal void DoPersistentSaved(Persistent p)
        {
            // Raised only when at least one handler is subscribed.
            if (_persistentSaved != null)
                _persistentSaved(this, p);
        }
    }
}

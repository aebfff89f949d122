/*
 * Keeps weak references to ICacheID objects in a map keyed first by exact runtime type and then by
 * CacheID, so cached objects can still be garbage-collected. CacheObject adds or replaces entries,
 * both retrieve methods read them and prune dead references, and UnCacheObject removes one. Every
 * method locks on the class type before touching the shared map.
 */
using System;
using System.Collections.Generic;

namespace DalviLin.Data
{
    /// <summary>
    /// Cache of data objects, so when the same data is requested from a service, we'll have a reference here to that same data.
    /// Also used to get a handle to an object based on its type and ID, for example when we need to set a binding to the particular object.
    /// </summary>
    public static class PortalObjectCache
    {
        /// <summary>
        /// The outer key is the object's GetType(), not a base class or interface, so an object
        /// cached as a subclass is found only by asking for that subclass type.
        /// </summary>
        internal readonly static Dictionary<Type, Dictionary<string, WeakReference>> objectWeakReferencesByType =
            new Dictionary<Type, Dictionary<string, WeakReference>>();

        public static IList<object> RetrieveObjects(Type objType)
        {
            List<object> retVal;
            lock (typeof(PortalObjectCache))
            {
                retVal = new List<object>();

                Dictionary<string, WeakReference> dictByType;
                if (objectWeakReferencesByType.TryGetValue(objType, out dictByType) && dictByType != null)
                {
                    // Dead keys are collected first and removed after the loop, because removing
                    // from a Dictionary while enumerating it throws.
                    List<string> referencesToFlush = new List<string>();
                    
                    foreach (KeyValuePair<string, WeakReference> kv in dictByType)
                    {
                        if (kv.Value.IsAlive)
                        {
                            ICacheID cacheObj = (ICacheID)kv.Value.Target;
                            // Target is read once into a local, so an object collected after the
                            // IsAlive check gives null here, and IsInstanceOfType returns false
                            // for null, so no null is added.
                            if (objType.IsInstanceOfType(cacheObj))
                                retVal.Add(cacheObj);
                        }
                        else
                            referencesToFlush.Add(kv.Key);
                    }

                    // Flush any weak references marked as dead
                    foreach (string s in referencesToFlush)
                        dictByType.Remove(s);
                }

                return retVal;
            }
        }

        public static void CacheObject(ICacheID obj)
        {
            lock (typeof(PortalObjectCache))
            {
                Type objType = obj.GetType();
                Dictionary<string, WeakReference> dictByType;
                if (!objectWeakReferencesByType.TryGetValue(objType, out dictByType) || dictByType == null)
                {
                    dictByType = new Dictionary<string, WeakReference>();
                    objectWeakReferencesByType[objType] = dictByType;
                }

                // A second object with the same type and CacheID replaces the earlier reference.
                dictByType[obj.CacheID] = new WeakReference(obj);
            }
        }

        public static ICacheID RetrieveObject(Type objType, string id)
        {
            lock (typeof(PortalObjectCache))
            {
                Dictionary<string, WeakReference> dictByType;
                if (objectWeakReferencesByType.TryGetValue(objType, out dictByType) && dictByType != null)
                {
                    WeakReference weakRef;
                    if (dictByType.TryGetValue(id, out weakRef))
                    {
                        // A dead reference is dropped on lookup, and the call returns null just as
                        // it does for an unknown type or ID.
                        if (weakRef.IsAlive)
                            return (ICacheID)weakRef.Target;
                        else
                            dictByType.Remove(id);
                    }
                }

                return null;
            }
        }

        public static void UnCacheObject(ICacheID obj)
        {
            lock (typeof(PortalObjectCache))
            {
                // The entry is found by runtime type and CacheID alone, so whatever is stored
                // under that pair is removed, even a different object with the same ID.
                Type objType = obj.GetType();
                Dictionary<string, WeakReference> dictByType;
                if (objectWeakReferencesByType.TryGetValue(objType, out dictByType) && dictByType != null)
                    dictByType.Remove(obj.CacheID);
            }
        }
    }
}

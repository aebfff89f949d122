/*
 * Plain holder for a link to a leaf in another database, identified by database name, leaf id and
 * field name.
 */
using System;

namespace DalviLin.Legacy.TreeData
{
    public class Reference
    {
        public string ReferentDB = String.Empty;
        /// <summary>
        /// Starts at -1, the same value LeafInfo uses for an id that has not been assigned.
        /// </summary>
        public int LeafId = -1;
        public string FieldName = String.Empty;

        public Reference()
        { }
    }
}

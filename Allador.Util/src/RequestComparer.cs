/*
 * Orders content requests by higher Priority first, then ascending RequestId, then ascending
 * ContentPath, so sorting puts the most urgent request at the front.
 */
using System;
using System.Collections.Generic;
using GlobalCommon;

namespace Allador.Util
{
    public class RequestComparer : Comparer<ContentRequest>
    {
        public RequestComparer()
        {

        }

        public override int Compare( ContentRequest x, ContentRequest y )
        {
            // The same reference, or two nulls, compares equal before any member is read.
            if ( x == y )
                return 0;

            int result = x.Priority.CompareTo( y.Priority ) * -1;
            if ( result == 0 )
            {
                result = x.RequestId.CompareTo( y.RequestId );
                if ( result == 0 )
                    result = x.ContentPath.CompareTo( y.ContentPath );
            }
            return result;
        }
    }
}

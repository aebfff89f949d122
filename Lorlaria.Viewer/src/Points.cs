/*
 * Holds an earned and a possible point count, with no logic.
 */
using DalviLin.Data;
using DalviLin.Viewers;
using Lorlaria.Data;
using GlobalCommon;

namespace Lorlaria.Viewer
{
    public class Points
    {
        public int PointsEarned;
        public int PossiblePoints;
    }
}

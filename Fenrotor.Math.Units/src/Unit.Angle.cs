/*
 * Supplies the plane-angle units, each getter building a new PlaneAngle Unit whose Multiply gives
 * radians per unit, so Convert passes every angle through radians. Radian, with a factor of 1, is
 * the standard unit.
 */
using System;

namespace Fenrotor.Math.Units
{
    #region Unit definitions
    public partial class Unit
    {
        /// <summary>
        /// Radian
        /// </summary>
        public static Unit Radian
        {
            get 
            { 
                return new Unit(UnitCategory.PlaneAngle) { name = "Radian", Symbols = { "rad" }, Multiply = 1 };
            }
        }
        /// <summary>
        /// Degree
        /// </summary>
        public static Unit Degree
        {
            // The factor is pi/180, so 90 deg times 0.01745329251994 gives about 1.5708 rad.
            get { return new Unit(UnitCategory.PlaneAngle) { name = "Degree", Symbols = { "deg" }, Multiply = 0.01745329251994 }; }
        }
        /// <summary>
        /// Gradian
        /// </summary>
        public static Unit Gradian
        {
            get { return new Unit(UnitCategory.PlaneAngle) { name = "Gradian", Symbols = { "grad" }, Multiply = 0.01570796326795 }; }
        }
        /// <summary>
        /// Rev
        /// </summary>
        public static Unit Rev
        {
            // The factor is 2 pi radians, so half a rev becomes about 3.1416 rad.
            get { return new Unit(UnitCategory.PlaneAngle) { name = "Rev", Symbols = { "rev" }, Multiply = 6.28318530718 }; }
        }
    }
    #endregion
}

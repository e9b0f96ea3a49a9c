/*
 * Defines time units in seconds: each getter returns a new Time-category Unit whose Multiply
 * counts seconds per unit, and Second with factor 1 is the standard. Two hours convert to minutes
 * as 2 × 3600 / 60 = 120.
 */
using System;
namespace Fenrotor.Math.Units
{
    #region Unit Definitions
    public partial class Unit
    {
        /// <summary>
        /// Seconds
        /// </summary>
        public static Unit Second
        {
            get 
            { 
                return new Unit(UnitCategory.Time) { name = "Second", Symbols = { "s", "sec" }, Multiply = 1 }; 
            }
        }
        /// <summary>
        /// Minutes
        /// </summary>
        public static Unit Minute
        {
            get { return new Unit(UnitCategory.Time) { name = "Minute", Symbols = { "min" }, Multiply = 60 }; }
        }

        /// <summary>
        /// Hours
        /// </summary>
        public static Unit Hour
        {
            // Both hr and h are added to Symbols.
            get { return new Unit(UnitCategory.Time) { name = "Hour", Symbols = { "hr", "h" }, Multiply = 3600 }; }
        }
        /// <summary>
        /// Kilosecond
        /// </summary>
        public static Unit Kilosecond
        {
            get { return new Unit(UnitCategory.Time) { name = "Kilosecond", Symbols = { "ks" }, Multiply = 1000 }; }
        }
    }
    #endregion
}

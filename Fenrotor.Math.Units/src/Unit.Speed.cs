/*
 * Defines speed units relative to meters per second: each getter returns a new Speed-category Unit
 * with a factor in m/s, and Convert passes values through that standard. So 36 kph become 36 ×
 * 0.2777777777778 = 10 m/s, or about 22.37 mph after dividing by 0.44704.
 */
using System;

namespace Fenrotor.Math.Units
{
    #region Unit definitions
    public partial class Unit
    {
        /// <summary>
        /// Meters per second
        /// </summary>
        public static Unit MetersPerSecond
        {
            get 
            { 
                return new Unit(UnitCategory.Speed) { name = "MetersPerSecond", Symbols = { "m/s" }, Multiply = 1 }; 
            }
        }
        /// <summary>
        /// Kilometers per hour
        /// </summary>
        public static Unit KilometersPerHour
        {
            // 0.2777777777778 is 1000 m / 3600 s, rounded to 13 decimals.
            get { return new Unit(UnitCategory.Speed) { name = "KilometersPerHour", Symbols = { "kph" }, Multiply = 0.2777777777778 }; }
        }
        /// <summary>
        /// Miles per hour
        /// </summary>
        public static Unit MilesPerHour
        {
            get { return new Unit(UnitCategory.Speed) { name = "MilesPerHour", Symbols = { "mph" }, Multiply = 0.44704 }; }
        }
        /// <summary>
        /// Meters per minute
        /// </summary>
        public static Unit MetersPerMinute
        {
            // Math.Pow(60, -1) is 1/60, so 120 m/min convert to 2 m/s.
            get { return new Unit(UnitCategory.Speed) { name = "MetersPerMinute", Symbols = { "m/min" }, Multiply = System.Math.Pow(60, -1) }; }
        }
        #region imperial

        /// <summary>
        /// Feet per second
        /// </summary>
        public static Unit FeetPerSecond
        {
            get { return new Unit(UnitCategory.Speed) { name = "FeetPerSecond", Symbols = { "ft/s" }, Multiply = 0.3048 }; }
        }
        #endregion
    }
    #endregion
}

namespace Fenrotor.Math.Units
{
    #region Unit definitions
    public partial class Unit
    {
        #region Metric
        /// <summary>
        /// KilogramMetersPerSecond
        /// </summary>
        public static Unit KilogramMetersPerSecond
        {
            get 
            { 
                // KilogramMetersPerSecond is the standard Momentum unit.
                return new Unit(UnitCategory.Momentum) { name = "KilogramMetersPerSecond", Symbols = { "kg.m/s" }, Multiply = 1 }; 
            }
        }
        #endregion

        #region Imperial
        /// <summary>
        /// Pound Feet Per Hour
        /// </summary>
        public static Unit PoundFeetPerHour
        {
            get
            {
                // Multiply converts a value in this unit to kg.m/s
                // (1 lb = 0.45359237 kg, 1 ft = 0.3048 m, 1 hr = 3600 s).
                return new Unit(UnitCategory.Momentum) { name = "PoundFeetPerHour", Symbols = { "lb.ft/hr" }, Multiply = 0.45359237 * 0.3048 / 3600};
            }
        }
        #endregion
    }
    #endregion
}

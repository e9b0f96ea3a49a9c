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
                // With Multiply = 1, converting between this unit and kg.m/s returns the input
                // value unchanged.
                return new Unit(UnitCategory.Momentum) { name = "PoundFeetPerHour", Symbols = { "lb.ft/hr" }, Multiply = 1};
            }
        }
        #endregion
    }
    #endregion
}

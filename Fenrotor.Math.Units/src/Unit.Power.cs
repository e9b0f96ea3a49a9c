/*
 * Defines power units against the watt: each getter builds a new Power-category Unit whose
 * Multiply is watts per unit, Watt being the factor-1 standard, and Convert scales through watts.
 * For instance, 100 hp become 74569.987 W, which is about 74.57 kW after dividing by 1000.
 */
using System;

namespace Fenrotor.Math.Units
{
    #region Unit definitions
    public partial class Unit
    {
        /// <summary>
        /// Watt
        /// </summary>
        public static Unit Watt
        {
            get 
            { 
                return new Unit(UnitCategory.Power) { name = "Watt", Symbols = { "W" }, Multiply = 1 }; 
            }
        }
        /// <summary>
        /// Horsepower
        /// </summary>
        public static Unit Horsepower
        {
            get { return new Unit(UnitCategory.Power) { name = "Horsepower", Symbols = { "hp" }, Multiply = 745.69987 }; }
        }
        /// <summary>
        /// Megawatt
        /// </summary>
        public static Unit Megawatt
        {
            // With 1000000 W per megawatt, 2.5 MW to kW is 2500000 / 1000 = 2500.
            get { return new Unit(UnitCategory.Power) { name = "Megawatt", Symbols = { "MW" }, Multiply = 1000000 }; }
        }
        /// <summary>
        /// Kilowatt
        /// </summary>
        public static Unit Kilowatt
        {
            get { return new Unit(UnitCategory.Power) { name = "Kilowatt", Symbols = { "kW" }, Multiply = 1000 }; }
        }
        /// <summary>
        /// Microwatt
        /// </summary>
        public static Unit Microwatt
        {
            // The factor is 10^-6 W, listed under both the micro sign and u symbols.
            get { return new Unit(UnitCategory.Power) { name = "Microwatt", Symbols = { "µW", "uW" }, Multiply = System.Math.Pow(10, -6) }; }
        }
        /// <summary>
        /// Nanowatt
        /// </summary>
        public static Unit Nanowatt
        {
            // Math.Pow(10, -9) is evaluated on every access because the getter builds a new Unit
            // each time.
            get { return new Unit(UnitCategory.Power) { name = "Nanowatt", Symbols = { "nW" }, Multiply = System.Math.Pow(10, -9) }; }
        }
        /// <summary>
        /// Milliwatt
        /// </summary>
        public static Unit Milliwatt
        {
            get { return new Unit(UnitCategory.Power) { name = "Milliwatt", Symbols = { "mW" }, Multiply = 0.001 }; }
        }
    }
    #endregion
}

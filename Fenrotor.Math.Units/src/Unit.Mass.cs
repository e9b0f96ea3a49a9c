/*
 * Defines mass units with the kilogram as the factor-1 standard, each getter returning a new
 * Mass-category Unit whose Multiply is kilograms per unit; the metric and imperial regions only
 * group the properties. Convert reaches kilograms by multiplying and leaves by dividing, so 3
 * stone to pounds is 3 × 6.35029318 = 19.0509 kg, then 19.0509 × 2.2046 gives about 42.0 lb. Ton
 * and USTon carry nearly equal factors but distinct names and symbols, so lookups by name see two
 * separate units.
 */
using System;

namespace Fenrotor.Math.Units
{
    #region Unit definitions
    public partial class Unit
    {
        #region metric
        /// <summary>
        /// Kilogram
        /// </summary>
        public static Unit Kilogram
        {
            get 
            { 
                return new Unit(UnitCategory.Mass) { name = "Kilogram", Symbols = { "kg" }, Multiply = 1 }; 
            }
        }
        /// <summary>
        /// Gram
        /// </summary>
        public static Unit Gram
        {
            get
            {
                // Gram is 0.001 kg, so 2500 g convert to 2.5 kg.
                return new Unit(UnitCategory.Mass) { name = "Gram", Symbols = { "g" }, Multiply = 0.001 };
            }
        }
        /// <summary>
        /// Milligram
        /// </summary>
        public static Unit Milligram
        {
            get
            {
                return new Unit(UnitCategory.Mass) { name = "Milligram", Symbols = { "mg" }, Multiply = 0.000001 };
            }
        }
        /// <summary>
        /// Microgram
        /// </summary>
        public static Unit Microgram
        {
            get
            {
                // The factor is 10^-9 kg, that is 10^-6 g, with two symbols for the micro prefix.
                return new Unit(UnitCategory.Mass) { name = "Microgram", Symbols = { "µg", "ug" }, Multiply = System.Math.Pow(10, -9) };
            }
        }
        /// <summary>
        /// Nanogram
        /// </summary>
        public static Unit Nanogram
        {
            get
            {
                return new Unit(UnitCategory.Mass) { name = "Nanogram", Symbols = { "ng" }, Multiply = System.Math.Pow(10, -12) };
            }
        }
        /// <summary>
        /// Megagram
        /// </summary>
        public static Unit Megagram
        {
            get
            {
                // Megagram has the same 1000 kg factor as Tonne, so converting between them
                // returns the input up to floating-point rounding.
                return new Unit(UnitCategory.Mass) { name = "Megagram", Symbols = { "Mg" }, Multiply = 1000 };
            }
        }
        /// <summary>
        /// Gigagram
        /// </summary>
        public static Unit Gigagram
        {
            get { return new Unit(UnitCategory.Mass) { name = "Gigagram", Symbols = { "Gg" }, Multiply = 1000000 }; }
        }
        /// <summary>
        /// Tonne (metric ton)
        /// </summary>
        public static Unit Tonne
        {
            get { return new Unit(UnitCategory.Mass) { name = "Tonne", Symbols = { "t" }, Multiply = 1000 }; }
        }
        /// <summary>
        /// Mass ton
        /// </summary>
        public static Unit Ton
        {
            // At 907.18474 kg per ton, 1 ton to tonnes is 907.18474 / 1000, about 0.907.
            get { return new Unit(UnitCategory.Mass) { name = "Ton", Symbols = { "ton" }, Multiply = 907.18474 }; }
        }
        #endregion
        #region imperial

        /// <summary>
        /// Mass stone
        /// </summary>
        public static Unit Stone
        {
            get { return new Unit(UnitCategory.Mass) { name = "Stone", Symbols = { "stone" }, Multiply = 6.35029318 }; }
        }
        /// <summary>
        /// USA ton
        /// </summary>
        public static Unit USTon
        {
            get { return new Unit(UnitCategory.Mass) { name = "USTon", Symbols = { "USTon" }, Multiply = 907.1847399 }; }
        }
        public static Unit CWT
        {
            // The factor 50.80234544 kg is 8 times the Stone factor 6.35029318.
            get { return new Unit(UnitCategory.Mass) { name = "CWT", Symbols = { "cwt" }, Multiply = 50.80234544 }; }
        }
        /// <summary>
        /// Pound
        /// </summary>
        public static Unit Pound
        {
            get
            {
                // Math.Pow(2.2046, -1) is 1 / 2.2046, about 0.453597 kg per pound.
                return new Unit(UnitCategory.Mass) { name = "Pound", Symbols = { "lb" }, Multiply = System.Math.Pow(2.2046, -1) };
            }
        }
        /// <summary>
        /// Ounce
        /// </summary>
        public static Unit Ounce
        {
            get
            {
                // The factor is 0.028349523125 kg, one sixteenth of the avoirdupois pound.
                return new Unit(UnitCategory.Mass) { name = "Ounce", Symbols = { "oz" }, Multiply = 0.028349523125 };
            }
        }
        #endregion
    }
    #endregion
}

/*
 * Defines length units relative to the meter: every getter returns a freshly built Length-category
 * Unit whose Multiply is meters per unit, and Meter, with 1.0, is the standard. Some symbol lists
 * carry more than one entry, including punctuation marks for feet and inches. Convert scales by
 * the source factor and divides by the target factor, so 1 mile to feet is 1609.344 / 0.3048 =
 * 5280.
 */
using System;

namespace Fenrotor.Math.Units
{
    #region Unit definitions
    public partial class Unit
    {

        /// <summary>
        /// Meter
        /// </summary>
        public static Unit Meter
        {
            get 
            { 
                return new Unit(UnitCategory.Length) { name = "Meter", Symbols = { "m" }, Multiply = 1.0 }; 
            }
        }
        /// <summary>
        /// Yard
        /// </summary>
        public static Unit Yard
        {
            // 0.9144 m per yard is three times the 0.3048 factor of Feet.
            get { return new Unit(UnitCategory.Length) { name = "Yard", Symbols = { "yd" }, Multiply = 0.9144 }; }
        }
        /// <summary>
        /// Feet
        /// </summary>
        public static Unit Feet
        {
            // The apostrophe is a second symbol alongside ft, and both sit in the same Symbols
            // list.
            get { return new Unit(UnitCategory.Length) { name = "Feet", Symbols = { "ft", "'" }, Multiply = 0.3048 }; }
        }
        /// <summary>
        /// Chain
        /// </summary>
        public static Unit Chain
        {
            // 20.1168 m is 22 yards of 0.9144 m.
            get { return new Unit(UnitCategory.Length) { name = "Chain", Symbols = { "chain" }, Multiply = 20.1168 }; }
        }
        /// <summary>
        /// Mile
        /// </summary>
        public static Unit Mile
        {
            get { return new Unit(UnitCategory.Length) { name = "Mile", Symbols = { "mile", "mi" }, Multiply = 1609.344 }; }
        }
        /// <summary>
        /// Kilometer
        /// </summary>
        public static Unit Kilometer
        {
            // With 1000 m per kilometer, 5 km to miles is 5000 / 1609.344, about 3.107.
            get { return new Unit(UnitCategory.Length) { name = "Kilometer", Symbols = { "km" }, Multiply = 1000 }; }
        }
        /// <summary>
        /// Megameter
        /// </summary>
        public static Unit Megameter
        {
            get { return new Unit(UnitCategory.Length) { name = "Megameter", Symbols = { "Mm" }, Multiply = 1000000 }; }
        }
        /// <summary>
        /// Gigameter
        /// </summary>
        public static Unit Gigameter
        {
            get { return new Unit(UnitCategory.Length) { name = "Gigameter", Symbols = { "Gm" }, Multiply = 1000000000 }; }
        }
        /// <summary>
        /// Furlong
        /// </summary>
        public static Unit Furlong
        {
            // 201.168 m is ten times the Chain factor, so 1 furlong converts to 10 chains.
            get { return new Unit(UnitCategory.Length) { name = "Furlong", Symbols = { "furlong" }, Multiply = 201.168 }; }
        }
        /// <summary>
        /// Thou
        /// </summary>
        public static Unit Thou
        {
            // 2.54e-5 m is one thousandth of the 0.0254 Inch factor.
            get { return new Unit(UnitCategory.Length) { name = "Thou", Symbols = { "thou" }, Multiply = 2.54 * System.Math.Pow(10, -5) }; }
        }
        /// <summary>
        /// Micron
        /// </summary>
        public static Unit Micron
        {
            // The factor is 10^-6 m, registered under both the micro sign form and um.
            get { return new Unit(UnitCategory.Length) { name = "Micron", Symbols = { "µm", "um" }, Multiply = System.Math.Pow(10, -6) }; }
        }
        /// <summary>
        /// Inch
        /// </summary>
        public static Unit Inch
        {
            // The escaped double quote adds a second symbol made of a single quotation-mark
            // character.
            get { return new Unit(UnitCategory.Length) { name = "Inch", Symbols = { "in", "\"" }, Multiply = 0.0254 }; }
        }
        /// <summary>
        /// Centimeter
        /// </summary>
        public static Unit Centimeter
        {
            get { return new Unit(UnitCategory.Length) { name = "Centimeter", Symbols = { "cm" }, Multiply = 0.01 }; }
        }
        /// <summary>
        /// Millimeter
        /// </summary>
        public static Unit Millimeter
        {
            get { return new Unit(UnitCategory.Length) { name = "Millimeter", Symbols = { "mm" }, Multiply = 0.001 }; }
        }
    }
    #endregion
}

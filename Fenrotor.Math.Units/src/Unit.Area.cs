/*
 * Defines the area units as static getters, each returning a new Area-category Unit with a name,
 * one symbol and a factor to square meters. Convert multiplies a value by the source unit's
 * Multiply to reach square meters and divides by the target's Multiply, so 1 hectare to acres is
 * 10000 / 4046.856, about 2.471. Each getter constructs a new instance, so changes made to a
 * returned unit's Symbols list never reach the next caller. GetSupportedUnits lists these units by
 * reading every public static property of Unit through reflection.
 */
using System;

namespace Fenrotor.Math.Units
{
    #region Unit definitions
    public partial class Unit
    {
        #region metric
        /// <summary>
        /// Square Meter
        /// </summary>
        public static Unit SquareMeter
        {
            get 
            { 
                // No Multiply is set, so the field default of 1 applies and the square meter is
                // the category's standard unit.
                return new Unit(UnitCategory.Area) { name = "SquareMeter", Symbols = { "sq.m" } }; 
            }
        }
        /// <summary>
        /// Acre
        /// </summary>
        public static Unit Acre
        {
            get { return new Unit(UnitCategory.Area) { name = "Acre", Symbols = { "acre" }, Multiply = 4046.856 }; }
        }
        /// <summary>
        /// Are
        /// </summary>
        public static Unit Are
        {
            get { return new Unit(UnitCategory.Area) { name = "Are", Symbols = { "are" }, Multiply = 100 }; }
        }
        /// <summary>
        /// Barn
        /// </summary>
        public static Unit Barn
        {
            // The factor is 10^-28 square meters, computed by Math.Pow each time the getter runs.
            get { return new Unit(UnitCategory.Area) { name = "Barn", Symbols = { "barn" }, Multiply = System.Math.Pow(10, -28) }; }
        }
        /// <summary>
        /// Hectare
        /// </summary>
        public static Unit Hectare
        {
            get { return new Unit(UnitCategory.Area) { name = "Hectare", Symbols = { "hectare" }, Multiply = 10000 }; }
        }
        /// <summary>
        /// Rood
        /// </summary>
        public static Unit Rood
        {
            get { return new Unit(UnitCategory.Area) { name = "Rood", Symbols = { "rood" }, Multiply = 1011.71413184285 }; }
        }
        /// <summary>
        /// Square Centimeter
        /// </summary>
        public static Unit SquareCentimeter
        {
            get { return new Unit(UnitCategory.Area) { name = "SquareCentimeter", Symbols = { "sq.cm" }, Multiply = 0.0001 }; }
        }
        /// <summary>
        /// Square Kilometer
        /// </summary>
        public static Unit SquareKilometer
        {
            get { return new Unit(UnitCategory.Area) { name = "SquareKilometer", Symbols = { "sq.km" }, Multiply = 1000000 }; }
        }
        #endregion
        #region imperial

        /// <summary>
        /// Circular Mil
        /// </summary>
        public static Unit CircularMil
        {
            // The factor is 5.067075 times 10^-10 square meters, a product evaluated on every
            // access.
            get { return new Unit(UnitCategory.Area) { name = "CircularMil", Symbols = { "circularmil" }, Multiply = 5.067075 * System.Math.Pow(10, -10) }; }
        }
        /// <summary>
        /// Square Foot
        /// </summary>
        public static Unit SquareFoot
        {
            get { return new Unit(UnitCategory.Area) { name = "SquareFoot", Symbols = { "sq.ft" }, Multiply = 0.09290304 }; }
        }
        /// <summary>
        /// Square Inch
        /// </summary>
        public static Unit SquareInch
        {
            // The factor is 6.4516e-4 square meters, the square of the 0.0254 m inch.
            get { return new Unit(UnitCategory.Area) { name = "SquareInch", Symbols = { "sq.in" }, Multiply = (6.4516 * System.Math.Pow(10, -4)) }; }
        }
        /// <summary>
        /// Square Mile
        /// </summary>
        public static Unit SquareMile
        {
            // One square mile converts to 2,589,988 square meters.
            get { return new Unit(UnitCategory.Area) { name = "SquareMile", Symbols = { "sq.mi" }, Multiply = 2589988 }; }
        }
        /// <summary>
        /// Square Yard
        /// </summary>
        public static Unit SquareYard
        {
            get { return new Unit(UnitCategory.Area) { name = "SquareYard", Symbols = { "sq.yd" }, Multiply = 0.8361274 }; }
        }

        #endregion
    }
    #endregion
}

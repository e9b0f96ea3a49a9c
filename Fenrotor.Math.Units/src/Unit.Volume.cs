/*
 * Defines volume units against the cubic meter: each getter builds a fresh Volume-category Unit
 * holding a name, symbols and a Multiply in cubic meters per unit, and Convert scales through that
 * standard. The metric and imperial regions only group the properties; all of them sit in the same
 * partial class, so GetSupportedUnits finds them by reflection. For example, 2 cu.ft become 2 ×
 * 0.02831685 = 0.0566337 cu.m, and dividing by the Barrel factor 0.1589873 gives about 0.356
 * barrel.
 */
using System;

namespace Fenrotor.Math.Units
{
    #region Unit definitions
    public partial class Unit
    {
        #region metric
        /// <summary>
        /// Cubic meter
        /// </summary>
        public static Unit CubicMeter
        {
            get 
            { 
                // Multiply is not set, leaving the default 1, so the cubic meter is this
                // category's standard.
                return new Unit(UnitCategory.Volume) { name = "CubicMeter", Symbols = { "cu.m" } }; 
            }
        }
        /// <summary>
        /// Cubic foot
        /// </summary>
        public static Unit CubicFoot
        {
            get { return new Unit(UnitCategory.Volume) { name = "CubicFoot", Symbols = { "cu.ft" }, Multiply = 0.02831685 }; }
        }
        /// <summary>
        /// Cubic centimeter
        /// </summary>
        public static Unit CubicCentimeter
        {
            // The factor is 0.000001 cu.m because 1 cu.m holds 1,000,000 cu.cm, the cube of 100.
            get { return new Unit(UnitCategory.Volume) { name = "CubicCentimeter", Symbols = { "cu.cm" }, Multiply = 0.000001 }; }
        }
        /// <summary>
        /// Cubic millimiter
        /// </summary>
        public static Unit CubicMillimeter
        {
            // The factor is 10^-9 cu.m, the cube of 0.001 m.
            get { return new Unit(UnitCategory.Volume) { name = "CubicMillimeter", Symbols = { "cu.mm" }, Multiply = 0.000000001 }; }
        }
        #endregion
        #region imperial

        /// <summary>
        /// Acre foot
        /// </summary>
        public static Unit AcreFoot
        {
            get { return new Unit(UnitCategory.Volume) { name = "AcreFoot", Symbols = { "acrefeet" }, Multiply = 1233.482 }; }
        }
        /// <summary>
        /// Barrel
        /// </summary>
        public static Unit Barrel
        {
            get { return new Unit(UnitCategory.Volume) { name = "Barrel", Symbols = { "barrel" }, Multiply = 0.1589873 }; }
        }
        /// <summary>
        /// Bushel
        /// </summary>
        public static Unit Bushel
        {
            get { return new Unit(UnitCategory.Volume) { name = "Bushel", Symbols = { "bushel" }, Multiply = 0.03523907 }; }
        }
        /// <summary>
        /// Cup
        /// </summary>
        public static Unit Cup
        {
            // 0.0002365882 cu.m per cup is twice the Gill factor 0.0001182941.
            get { return new Unit(UnitCategory.Volume) { name = "Cup", Symbols = { "cup" }, Multiply = 0.0002365882 }; }
        }
        /// <summary>
        /// Fluid ounce
        /// </summary>
        public static Unit FluidOunce
        {
            // Eight of these 0.00002957353 cu.m factors give about 0.0002365882, the Cup factor.
            get { return new Unit(UnitCategory.Volume) { name = "FluidOunce", Symbols = { "fl.oz" }, Multiply = 0.00002957353 }; }
        }
        /// <summary>
        /// Gallon
        /// </summary>
        public static Unit Gallon
        {
            get { return new Unit(UnitCategory.Volume) { name = "Gallon", Symbols = { "gal" }, Multiply = 0.004404884 }; }
        }
        /// <summary>
        /// Gill
        /// </summary>
        public static Unit Gill
        {
            get { return new Unit(UnitCategory.Volume) { name = "Gill", Symbols = { "gill" }, Multiply = 0.0001182941 }; }
        }
        /// <summary>
        /// Cubic inch
        /// </summary>
        public static Unit CubicInch
        {
            // 0.00001638706 cu.m is about the cube of the 0.0254 m inch.
            get { return new Unit(UnitCategory.Volume) { name = "CubicInch", Symbols = { "cu.in" }, Multiply = 0.00001638706 }; }
        }
        /// <summary>
        /// Liter
        /// </summary>
        public static Unit Liter
        {
            get { return new Unit(UnitCategory.Volume) { name = "Liter", Symbols = { "L" }, Multiply = 0.001000028 }; }
        }
        /// <summary>
        /// Dry ounce
        /// </summary>
        public static Unit DryOunce
        {
            // The property is DryOunce, but its Name is Ounce and its symbol oz, the same as the
            // mass unit; Convert still keeps the two apart by category.
            get { return new Unit(UnitCategory.Volume) { name = "Ounce", Symbols = { "oz" }, Multiply = 0.00002957353 }; }
        }
        /// <summary>
        /// Peck
        /// </summary>
        public static Unit Peck
        {
            // 8.809768e-3 cu.m is about one quarter of the Bushel factor 0.03523907.
            get { return new Unit(UnitCategory.Volume) { name = "Peck", Symbols = { "peck" }, Multiply = 8.809768 * System.Math.Pow(10, -3) }; }
        }
        /// <summary>
        /// Pint
        /// </summary>
        public static Unit Pint
        {
            // 4.731765e-4 cu.m is about twice the Cup factor.
            get { return new Unit(UnitCategory.Volume) { name = "Pint", Symbols = { "pint" }, Multiply = 4.731765 * System.Math.Pow(10, -4) }; }
        }
        /// <summary>
        /// Quart
        /// </summary>
        public static Unit Quart
        {
            // 9.46353e-4 cu.m is twice the Pint factor, so 1 quart converts to about 2 pints.
            get { return new Unit(UnitCategory.Volume) { name = "Quart", Symbols = { "quart" }, Multiply = 9.46353 * System.Math.Pow(10, -4) }; }
        }
        /// <summary>
        /// Stere
        /// </summary>
        public static Unit Stere
        {
            // Multiply is 1, equal to CubicMeter's default, so 1 stere converts to exactly 1 cu.m.
            get { return new Unit(UnitCategory.Volume) { name = "Stere", Symbols = { "stere" }, Multiply = 1 }; }
        }
        /// <summary>
        /// Tablespoon
        /// </summary>
        public static Unit Tablespoon
        {
            // 1.478676e-5 cu.m per tablespoon is about three times the Teaspoon factor
            // 4.928922e-6.
            get { return new Unit(UnitCategory.Volume) { name = "Tablespoon", Symbols = { "tbsp" }, Multiply = 1.478676E-05 }; }
        }
        /// <summary>
        /// Teaspoon
        /// </summary>
        public static Unit Teaspoon
        {
            get { return new Unit(UnitCategory.Volume) { name = "Teaspoon", Symbols = { "tsp" }, Multiply = 4.928922E-06 }; }
        }
        /// <summary>
        /// Cubic yard
        /// </summary>
        public static Unit CubicYard
        {
            // 0.7645549 cu.m is about 27 times the CubicFoot factor 0.02831685.
            get { return new Unit(UnitCategory.Volume) { name = "CubicYard", Symbols = { "cu.yd" }, Multiply = 0.7645549 }; }
        }
        #endregion
    }
    #endregion
}

/*
 * Defines energy units on the joule scale: each getter returns a fresh Energy-category Unit whose
 * Multiply is the number of joules in one unit, with Joule as the factor-1 standard. Convert goes
 * through joules, so 1 Btu into calories is 1055.05585 / 4.1868, about 252. None of these units
 * set PreAdd or Add, so conversions here are pure scaling and map zero to zero.
 */
using System;

namespace Fenrotor.Math.Units
{
    #region Unit definitions
    public partial class Unit
    {
        /// <summary>
        /// Joule
        /// </summary>
        public static Unit Joule
        {
            get 
            { 
                return new Unit(UnitCategory.Energy) { name = "Joule", Symbols = { "J" }, Multiply = 1 }; 
            }
        }
        /// <summary>
        /// Erg
        /// </summary>
        public static Unit Erg
        {
            // One erg is 10^-7 J, so 5,000,000 erg convert to 0.5 J.
            get { return new Unit(UnitCategory.Energy) { name = "Erg", Symbols = { "erg" }, Multiply = System.Math.Pow(10, -7) }; }
        }
        /// <summary>
        /// Calorie
        /// </summary>
        public static Unit Calorie
        {
            // At 4.1868 J per calorie, a value of 2.5 cal becomes 10.467 J in the standard unit.
            get { return new Unit(UnitCategory.Energy) { name = "Calorie", Symbols = { "cal" }, Multiply = 4.1868 }; }
        }
        /// <summary>
        /// Btu
        /// </summary>
        public static Unit Btu
        {
            get 
            { 
                return new Unit(UnitCategory.Energy) 
                { 
                    name = "Btu", 
                    Symbols = { "Btu" }, 
                    Multiply = 1055.05585 
                }; 
            }
        }
        /// <summary>
        /// Therm
        /// </summary>
        public static Unit Therm
        {
            // This factor is 1e5 times the Btu factor.
            get { return new Unit(UnitCategory.Energy) { name = "Therm", Symbols = { "therm" }, Multiply = 1.05505585E+08 }; }
        }
        /// <summary>
        /// Millijoule
        /// </summary>
        public static Unit Millijoule
        {
            get { return new Unit(UnitCategory.Energy) { name = "Millijoule", Symbols = { "mJ" }, Multiply = 0.001 }; }
        }
        /// <summary>
        /// Megajoule
        /// </summary>
        public static Unit Megajoule
        {
            get { return new Unit(UnitCategory.Energy) { name = "Megajoule", Symbols = { "MJ" }, Multiply = 1000000 }; }
        }
        /// <summary>
        /// Kilojoule
        /// </summary>
        public static Unit Kilojoule
        {
            // With a factor of 1000, 3 kJ to megajoules is 3000 / 1000000 = 0.003.
            get { return new Unit(UnitCategory.Energy) { name = "Kilojoule", Symbols = { "kJ" }, Multiply = 1000 }; }
        }
        /// <summary>
        /// Gigajoule
        /// </summary>
        public static Unit Gigajoule
        {
            get { return new Unit(UnitCategory.Energy) { name = "Gigajoule", Symbols = { "GJ" }, Multiply = 1E+09 }; }
        }
        /// <summary>
        /// Microjoule
        /// </summary>
        public static Unit Microjoule
        {
            // Two symbols are added, the micro sign form and a plain u spelling, so either string
            // appears in Symbols.
            get { return new Unit(UnitCategory.Energy) { name = "Microjoule", Symbols = { "µJ", "uJ" }, Multiply = System.Math.Pow(10, -6) }; }
        }
        /// <summary>
        /// Nanojoule
        /// </summary>
        public static Unit Nanojoule
        {
            get { return new Unit(UnitCategory.Energy) { name = "Nanojoule", Symbols = { "nJ" }, Multiply = System.Math.Pow(10, -9) }; }
        }
    }
    #endregion
}

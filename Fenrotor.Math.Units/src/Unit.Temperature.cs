/*
 * Defines temperature units around the kelvin; some units set PreAdd and Add, so Convert applies
 * ((value + PreAdd) × Multiply) + Add to reach kelvin and reverses it as ((kelvin − Add) /
 * Multiply) − PreAdd for the target. The order matters: PreAdd shifts the value before scaling and
 * Add after it, which lets Fahrenheit move its zero first. Each getter returns a new Unit, so
 * these offsets cannot leak between callers.
 */
using System;

namespace Fenrotor.Math.Units
{
    #region Unit definitions
    public partial class Unit
    {
        /// <summary>
        /// Kelvin
        /// </summary>
        public static Unit Kelvin
        {
            get 
            { 
                return new Unit(UnitCategory.Temperature) { name = "Kelvin", Symbols = { "K" }, Multiply = 1 }; 
            }
        }
        /// <summary>
        /// Celcius
        /// </summary>
        public static Unit Celcius
        {
            // Only Add is set, with Multiply left at 1, so 25 C become 25 + 273.15 = 298.15 K.
            get { return new Unit(UnitCategory.Temperature) { name = "Celcius", Symbols = { "C" }, Add = 273.15 }; }
        }
        /// <summary>
        /// Centigrade
        /// </summary>
        public static Unit Centigrade
        {
            get 
            { 
                // Centigrade has the same offset as Celcius, so converting between the two returns
                // the input up to floating-point rounding.
                return new Unit(UnitCategory.Temperature) 
                { 
                    name = "Centigrade", 
                    Symbols = { "centigrade" }, 
                    Add = 273.15 
                }; 
            }
        }
        /// <summary>
        /// Fahrenheit
        /// </summary>
        public static Unit Fahrenheit
        {
            // For 212 F, (212 − 32) × (1/1.8) = 100, plus 273.15 gives 373.15 K; going back,
            // (373.15 − 273.15) × 1.8 + 32 = 212.
            get { return new Unit(UnitCategory.Temperature) { name = "Fahrenheit", Symbols = { "F" }, PreAdd = -32, Multiply = System.Math.Pow(1.8, -1), Add = 273.15 }; }
        }
        /// <summary>
        /// Millikelvin
        /// </summary>
        public static Unit Millikelvin
        {
            // Prefixed kelvins have no offsets and convert by scaling alone, so 500 mK are 0.5 K.
            get { return new Unit(UnitCategory.Temperature) { name = "Millikelvin", Symbols = { "mK" }, Multiply = 0.001 }; }
        }
        /// <summary>
        /// Microkelvin
        /// </summary>
        public static Unit Microkelvin
        {
            get { return new Unit(UnitCategory.Temperature) { name = "Microkelvin", Symbols = { "µK", "uK" }, Multiply = System.Math.Pow(10, -6) }; }
        }
        /// <summary>
        /// Nanokelvin
        /// </summary>
        public static Unit Nanokelvin
        {
            get { return new Unit(UnitCategory.Temperature) { name = "Nanokelvin", Symbols = { "nK" }, Multiply = System.Math.Pow(10, -9) }; }
        }
        /// <summary>
        /// Kilokelvin
        /// </summary>
        public static Unit Kilokelvin
        {
            get { return new Unit(UnitCategory.Temperature) { name = "Kilokelvin", Symbols = { "kK" }, Multiply = 1000 }; }
        }
        /// <summary>
        /// Megakelvin
        /// </summary>
        public static Unit Megakelvin
        {
            get { return new Unit(UnitCategory.Temperature) { name = "Megakelvin", Symbols = { "MK" }, Multiply = 1000000 }; }
        }
        /// <summary>
        /// Reaumur
        /// </summary>
        public static Unit Reaumur
        {
            // Multiply is 1.25 and Add is 273.15, so 0 Reaumur becomes 273.15 K and each degree
            // spans 1.25 K.
            get { return new Unit(UnitCategory.Temperature) { name = "Reaumur", Symbols = { "R" }, Multiply = 1.25, Add = 273.15 }; }
        }
    }
    #endregion
}

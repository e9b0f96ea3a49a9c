/*
 * Defines force units measured against the newton: each getter returns a new Force-category Unit
 * with a name, symbols and a Multiply giving newtons per unit, and Newton with factor 1 is the
 * standard. Convert throws an ArgumentException for a target from another category, so these units
 * only pair with each other. As an example, 2 tonf become 2 × 9964.0164161 = 19928.03 N, and then
 * 19928.03 / 9806.65 gives about 2.032 tonnef.
 */
using System;

namespace Fenrotor.Math.Units
{
    #region Unit definitions
    public partial class Unit
    {
        /// <summary>
        /// Newton
        /// </summary>
        public static Unit Newton
        {
            get 
            { 
                return new Unit(UnitCategory.Force) { name = "Newton", Symbols = { "N" }, Multiply = 1 }; 
            }
        }
        /// <summary>
        /// Dyne
        /// </summary>
        public static Unit Dyne
        {
            // One dyne is 10^-5 N, computed with Math.Pow on every access.
            get { return new Unit(UnitCategory.Force) { name = "Dyne", Symbols = { "dyn" }, Multiply = System.Math.Pow(10, -5) }; }
        }
        /// <summary>
        /// Pound force
        /// </summary>
        public static Unit PoundForce
        {
            // At 4.448221615 N per lbf, 10 lbf convert to about 44.48 N.
            get { return new Unit(UnitCategory.Force) { name = "PoundForce", Symbols = { "lbf" }, Multiply = 4.448221615 }; }
        }
        /// <summary>
        /// Ton force
        /// </summary>
        public static Unit TonForce
        {
            get { return new Unit(UnitCategory.Force) { name = "TonForce", Symbols = { "tonf" }, Multiply = 9964.0164161 }; }
        }
        /// <summary>
        /// Tonne force
        /// </summary>
        public static Unit TonneForce
        {
            // 9806.65 N is one tonne times the standard gravity of 9.80665 m/s².
            get { return new Unit(UnitCategory.Force) { name = "TonneForce", Symbols = { "tonnef" }, Multiply = 9806.65 }; }
        }
        /// <summary>
        /// Meganewton
        /// </summary>
        public static Unit MegaNewton
        {
            get { return new Unit(UnitCategory.Force) { name = "MegaNewton", Symbols = { "MN" }, Multiply = 1000000 }; }
        }
        /// <summary>
        /// Giganewton
        /// </summary>
        public static Unit GigaNewton
        {
            get { return new Unit(UnitCategory.Force) { name = "GigaNewton", Symbols = { "GN" }, Multiply = 1000000000 }; }
        }
        /// <summary>
        /// Kilonewton
        /// </summary>
        public static Unit KiloNewton
        {
            get { return new Unit(UnitCategory.Force) { name = "KiloNewton", Symbols = { "kN" }, Multiply = 1000 }; }
        }
        /// <summary>
        /// Millinewton
        /// </summary>
        public static Unit MilliNewton
        {
            get { return new Unit(UnitCategory.Force) { name = "MilliNewton", Symbols = { "mN" }, Multiply = 0.001 }; }
        }
        /// <summary>
        /// Micronewton
        /// </summary>
        public static Unit MicroNewton
        {
            // Both the micro sign and the letter u are registered as symbols for the same unit.
            get { return new Unit(UnitCategory.Force) { name = "MicroNewton", Symbols = { "µN", "uN" }, Multiply = System.Math.Pow(10, -6) }; }
        }
        /// <summary>
        /// Nanonewton
        /// </summary>
        public static Unit NanoNewton
        {
            // The factor is 10^-9 N, so 1 N expressed in nN is 1 / 1e-9 = 1e9.
            get { return new Unit(UnitCategory.Force) { name = "NanoNewton", Symbols = { "nN" }, Multiply = System.Math.Pow(10, -9) }; }
        }
    }
    #endregion
}

using System;
using System.Collections.Generic;

namespace Fenrotor.Math.Units
{
    #region Class Unit
    /// <summary>
    /// Class-representation for every existed in this library unit
    /// </summary>
    public partial class Unit
    {
        #region Members
        /// <summary>
        /// Pre-add value
        /// </summary>
        protected double preAdd = 0;
        /// <summary>
        /// Add-value
        /// </summary>
        protected double add = 0;
        /// <summary>
        /// Full name of Unit
        /// </summary>
        protected string name = null;
        /// <summary>
        /// List of symbols for concrete instance
        /// </summary>
        protected List<string> symbols = new List<string>();
        /// <summary>
        /// Type of unit (temperature, area)
        /// </summary>
        protected UnitCategory category = UnitCategory.Mass;
        /// <summary>
        /// Multiply-value
        /// </summary>
        protected double multiply = 1;
        #endregion
        #region CTOR
        /// <summary>
        /// Ctor with type-checking
        /// </summary>
        /// <param name="category">Type of Unit</param>
        protected Unit(UnitCategory category)
        {
            // The category is fixed at construction, and Convert compares it before any arithmetic
            // is done.
            this.category = category;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Concert Unit to Standard unit of concrete category
        /// </summary>
        /// <param name="source">Value in this unit</param>
        /// <returns>Value in Standard unit</returns>
        protected double ConvertToStandard(double source)
        {
            // Standard = (source + PreAdd) * Multiply + Add. For example, 212 °F gives (212 - 32)
            // * (1 / 1.8) + 273.15 = 373.15 K.
            return ((source + this.PreAdd) * this.Multiply) + this.Add;
        }
        /// <summary>
        /// Convert unit to another one
        /// </summary>
        /// <param name="source">Source value in current unit</param>
        /// <param name="targetUnit">Target unit for instance value</param>
        /// <returns>Value in converted unit</returns>
        public double Convert(double source, Unit targetUnit)
        {
            // Units in different categories share no standard unit, so their values cannot be
            // compared.
            if (this.Category != targetUnit.Category)
            {
                // The check compares categories only. A null targetUnit throws
                // NullReferenceException here, not this exception.
                throw new ArgumentException("Cannot convert between different UnitCategory types.");
            }

            // The value first goes to the category's standard unit, then into the target unit, so
            // every pair of units in a category works.
            source = ConvertToStandard(source);
            // This is the exact inverse of ConvertToStandard: subtract Add, divide by Multiply,
            // then subtract PreAdd. For 373.15 K to °F: (373.15 - 273.15) / (1 / 1.8) - (-32) =
            // 212.
            return ((source - targetUnit.Add) / targetUnit.Multiply) - targetUnit.PreAdd;
        }

        /// <summary>
        /// Method used to get the list of supported categories
        /// </summary>
        /// <returns></returns>
        public static List<UnitCategory> GetSupportedUnitCategories()
        {
            // The list covers every UnitCategory member, including categories whose units define
            // few factors.
            return Fenrotor.Collections.Generic.EnumList.EnumToList<UnitCategory>();
        }

        /// <summary>
        /// Return unit by name if contained
        /// </summary>
        /// <param name="unitName">Name of a unit to get</param>
        /// <returns>Found unit or null</returns>
        public static Unit GetUnit(string unitName)
        {
            // Every unit is rebuilt on each call, because each property getter creates a new
            // instance.
            List<Unit> units = Unit.GetSupportedUnits();
            // The name match is exact and case-sensitive. It returns the first match in reflection
            // order, or null when nothing matches.
            return units.Find((u) => { return (u.Name == unitName); });
        }
        /// <summary>
        /// Method used to get every unit presented in this library
        /// </summary>
        /// <returns></returns>
        public static List<Unit> GetSupportedUnits()
        {
            Type _thisType = typeof(Unit);
            // Only public static properties are collected, so every unit must be exposed that way
            // to be found.
            System.Reflection.PropertyInfo[] props = _thisType.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            List<Unit> units = new List<Unit>();
            foreach (var prop in props)
            {
                // This skips inherited static properties, so properties declared on derived types
                // are left out.
                if (prop.CanRead == true && prop.DeclaringType.FullName == _thisType.FullName)
                {
                    // The cast assumes every public static property on Unit returns a Unit. Adding
                    // one of another type makes this throw InvalidCastException.
                    units.Add((Unit)prop.GetValue(null, null));
                }
            }
            // The result is a new list of new instances. Callers may change it without affecting
            // other callers.
            return units;
        }
        /// <summary>
        /// Method used to get every unit in concrete category
        /// </summary>
        /// <returns></returns>
        public static List<Unit> GetSupportedUnits(UnitCategory category)
        {
            // An empty list comes back when no unit has the category.
            List<Unit> des = new List<Unit>();
            foreach (var unit in Unit.GetSupportedUnits())
            {
                if (unit.Category == category)
                {
                    des.Add(unit);
                }
            }
            return des;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Name-Property
        /// </summary>
        public string Name
        {
            get { return name; }
        }
        /// <summary>
        /// List of symbols of instance
        /// </summary>
        public List<string> Symbols
        {
            // The live list is returned, but only for this instance, because every getter builds a
            // fresh Unit.
            get { return symbols; }
        }
        /// <summary>
        /// Type of Unit
        /// </summary>
        protected UnitCategory Category
        {
            get { return category; }
            set { category = value; }
        }
        /// <summary>
        /// Pre-add value (for temperature)
        /// </summary>
        internal double PreAdd
        {
            // PreAdd is added before Multiply is applied. It is only nonzero for offset scales
            // such as Fahrenheit.
            get { return preAdd; }
            set { preAdd = value; }
        }
        /// <summary>
        /// Add-value (for temperature)
        /// </summary>
        internal double Add
        {
            // Add is applied after Multiply, in standard units. Celsius uses 273.15, so 25 °C
            // becomes 298.15 K.
            get { return add; }
            set { add = value; }
        }
        /// <summary>
        /// Multiply-value
        /// </summary>
        internal double Multiply
        {
            // The default of 1 makes a unit equal to the standard unit. Setting it to zero makes
            // Convert divide by zero when this unit is the target.
            get { return multiply; }
            set { multiply = value; }
        }
        #endregion
    }
    #endregion
    #region Enum UnitCategory
    /// <summary>
    /// Category of every instance
    /// </summary>
    public enum UnitCategory
    {
        /// <summary>
        /// Explicit values start at 0. Inserting a member in the middle shifts the numeric value of
        /// every later member.
        /// </summary>
        Area = 0,
        Energy,
        Force,
        Length,
        Mass,
        Momentum,
        PlaneAngle,
        Power,
        Speed,
        Temperature,
        Time,
        Volume
    }
    #endregion
}

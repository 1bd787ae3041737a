using System.Collections.Generic;

namespace BraneDor
{
    /// <summary>
    /// 单位转换: values from Revit's internal units (feet) into a length unit named by a
    /// BIMQDisplayUnit key.
    /// </summary>
    public static class UnitConverter
    {
        /// <summary>
        /// 长度单位: the display unit that configured lengths are given in.
        /// </summary>
        public static string LengthUnit = BIMQDisplayUnit.Millimeters;

        // How many of each display unit make one internal unit.
        static readonly Dictionary<string, double> factors = new Dictionary<string, double>
        {
            { BIMQDisplayUnit.Feet, 1.0 },
            { BIMQDisplayUnit.Inches, 12.0 },
            { BIMQDisplayUnit.Meters, 0.3048 },
            { BIMQDisplayUnit.Decimeters, 3.048 },
            { BIMQDisplayUnit.Centimeters, 30.48 },
            { BIMQDisplayUnit.Millimeters, 304.8 },
        };

        /// <summary>
        /// 从API内部单位转换: internalValue (Revit internal units) expressed in unitKey. A key
        /// without a factor (not a length unit) leaves the value as it is.
        /// </summary>
        public static double CovertFromAPI(double internalValue, string unitKey)
        {
            double factor;
            if (unitKey != null && factors.TryGetValue(unitKey, out factor))
                return internalValue * factor;
            return internalValue;
        }
    }
}

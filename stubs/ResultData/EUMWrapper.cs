// Stand-in for the MikeZero EUM unit library: converts values between the stand-in's own unit codes.
// Codes (same thousand = same dimension, convertible): 1000 m, 1001 ft, 1002 cm, 1003 mm;
// 2000 m^3/s, 2001 l/s, 2002 ft^3/s; 3000 m/s, 3001 ft/s; 4000 m^3, 4001 l; 5000 - (dimensionless).
using System.Collections.Generic;

namespace LANNOLOR.Generic.MikeZero.EUM
{
    public static class EUMWrapper
    {
        static readonly Dictionary<int, (string Abbr, double Factor)> Units = new Dictionary<int, (string, double)>
        {
            {1000, ("m", 1)}, {1001, ("ft", 0.3048)}, {1002, ("cm", 0.01)}, {1003, ("mm", 0.001)},
            {2000, ("m^3/s", 1)}, {2001, ("l/s", 0.001)}, {2002, ("ft^3/s", 0.028316846592)},
            {3000, ("m/s", 1)}, {3001, ("ft/s", 0.3048)}, {4000, ("m^3", 1)}, {4001, ("l", 0.001)}, {5000, ("-", 1)}
        };

        // Returns false and leaves the value unchanged when either code is unknown or the dimensions differ.
        public static bool eumConvertUnit(int fromUnit, double value, int toUnit, out double result)
        {
            result = value;
            if (fromUnit / 1000 != toUnit / 1000 || !Units.TryGetValue(fromUnit, out var f) || !Units.TryGetValue(toUnit, out var t))
                return false;
            result = value * f.Factor / t.Factor;
            return true;
        }

        public static bool IsKnownUnit(int unit) => Units.ContainsKey(unit);

        public static string UnitAbbreviation(int unit) => Units.TryGetValue(unit, out var u) ? u.Abbr : unit.ToString();
    }
}

// Stand-in for the engine's VRage.Utils: MyValueFormatter, numbers formatted with a fixed count of decimal places.
using System.Globalization;

namespace VRage.Utils
{
    public static class MyValueFormatter
    {
        public static string GetFormatedFloat(float value, int decimalDigits) => value.ToString("N" + decimalDigits, CultureInfo.InvariantCulture);
    }
}

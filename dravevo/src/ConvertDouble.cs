using System;
using System.Globalization;

namespace dravevo
{
    public class ConvertDouble
    {
        public static double ToDouble(double value, int nrOfImportantDigits)
        {
            if (value == Double.NaN)
                return Double.NaN;
            else if (value == Double.NegativeInfinity)
                return Double.NegativeInfinity;
            else if (value == Double.PositiveInfinity)
                return Double.PositiveInfinity;
            else if (value == 0d)
                return 0d;

            // Clamped to 0..10 before the magnitude loops. The second loop can raise the count
            // again, which is why it is clamped a second time at the end.
            if (nrOfImportantDigits > 10)
                nrOfImportantDigits = 10;
            if (nrOfImportantDigits < 0)
                nrOfImportantDigits = 0;

            double tmp = 1.0;

            if (value > 0.0)
            {
                // When at least 3 digits are asked for, positive values below 0.001 are rounded
                // straight to that many decimal places and skip the significant-digit logic.
                if (value < 0.001)
                {
                    if (nrOfImportantDigits >= 3)
                        return Math.Round(value, nrOfImportantDigits);
                }

                tmp = 1.0;

                // Each power of ten the value reaches costs one decimal place. Example: 123.456
                // with 4 digits passes 1, 10 and 100, so the count drops to 1 and the result is
                // 123.5.
                while (value >= tmp)
                {
                    if (nrOfImportantDigits > 0)
                        nrOfImportantDigits--;
                    tmp *= 10.0;
                }

                tmp = 0.1;
                // Each extra leading zero after the point adds one decimal place. Example: 0.0123
                // with 3 digits gains one place and rounds to 4 decimals, giving 0.0123.
                while (value < tmp)
                {
                    nrOfImportantDigits++;
                    tmp /= 10.0;
                }
            }
            else
            {
                // Mirrors the positive branch with the thresholds negated.
                if (value > -0.001)
                {
                    if (nrOfImportantDigits >= 3)
                        return Math.Round(value, nrOfImportantDigits);
                }

                tmp = -1.0;

                while (value <= tmp)
                {
                    if (nrOfImportantDigits > 0)
                        nrOfImportantDigits--;
                    tmp *= 10.0;
                }

                tmp = -0.1;
                while (value > tmp)
                {
                    nrOfImportantDigits++;
                    tmp /= 10.0;
                }
            }

            // Tiny values can push the count far up. Example: 1.2e-12 with 2 digits climbs to 13,
            // is capped at 10, and rounds to 0.
            if (nrOfImportantDigits > 10)
                nrOfImportantDigits = 10;

            return Math.Round(value, nrOfImportantDigits);
        }

        public static string ToString(double value, int nrOfImportantDigits)
        {
            return ToDouble(value, nrOfImportantDigits).ToString();
        }
        /// <summary>
        /// The default ToString uses the current culture and adds no group separators, so whichever
        /// decimal mark it produced is the only one swapped for decimalSeparator.
        /// </summary>
        public static string ToString(double value, int nrOfImportantDigits, string decimalSeparator)
        {
            string result = ToDouble(value, nrOfImportantDigits).ToString();

            if(result.Contains(".") && decimalSeparator != ".")
                result = result.Replace(".", decimalSeparator);

            if (result.Contains(",") && decimalSeparator != ",")
                result = result.Replace(",", decimalSeparator);

            return result;
        }

        /// <summary>
        /// Commas are turned into points first, so "1,5" and "1.5" both parse as 1.5. As a result,
        /// text such as "1,000.5" becomes "1.000.5" and fails.
        /// </summary>
        public static bool TryConvertToDouble(string inValue, out double outValue)
        {
            // Stays -1 only on the trailing-point early return. A failed TryParse sets it to 0.
            outValue = -1d;

            string temp = inValue.Replace(",", ".");

            // Rejects a trailing separator. Example: "5," becomes "5." and returns false.
            if (temp.EndsWith("."))
                return false;

            NumberStyles style;
            CultureInfo culture;

            style = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite
                                        | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign
                                        | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent;

            // en-GB fixes '.' as the decimal point whatever the machine's culture is.
            culture = CultureInfo.CreateSpecificCulture("en-GB");

            if (double.TryParse(temp, style, culture, out outValue))
            {
                return true;
            }
            else
                return false;
        }
    }
}

/*
 * Turns an engineering-notation string such as "4k7" or "-2.2 M" into a number plus one prefix
 * letter. Parse reads the trimmed text once, building a number string and collecting the prefix
 * letters it finds. Value turns the pair back into text.
 */
using System;
using System.Linq;
using System.Text;

namespace Utils.EngineeringNotation
{
    public class UnitValue
    {
        /// <summary>
        /// A space means no prefix, and Value then ends with that space.
        /// </summary>
        private char multiple = ' ';
        private double BaseValue;

        public string Value
        {
            get
            {
                // "0.##" keeps at most two decimals, so 4.756 gives "4.76" and 4.7 gives "4.7".
                string mantissa = BaseValue.ToString("0.##");
                return mantissa + multiple.ToString(); 
            }
        }

        static public UnitValue Parse(string value)
        {
            UnitValue unitValue = new UnitValue();

            // ak je hodnota empty/null, vrat NaN
            if(String.IsNullOrEmpty(value))
            {
                unitValue.BaseValue = Double.NaN;
                return unitValue;
            }

            // ak je hodnota N/A, vrat NaN
            if(value.Contains("N/A"))
            {
                unitValue.BaseValue = Double.NaN;
                return unitValue;
            }

            //odstranime nadbytocne medzery
            value = value.Trim();

            char[] chars = value.ToCharArray();
            

            char[] units = { 'G', 'M', 'k', ' ', 'm', 'u', 'n', 'p' };

            StringBuilder sbNumber = new StringBuilder();
            StringBuilder sbUnits = new StringBuilder();

            bool point = false;

            for (int i = 0; i < chars.Length; i++)
            {
                char c = chars[i];

                // A minus after the first number character is dropped, not rejected.
                if (Char.IsDigit(c) || (c == '-' && sbNumber.Length == 0))
                {
                    // A leading minus sign makes the value negative.
                    sbNumber.Append(c);
                }
                else if (c == ',' || c == '.')
                {
                    // A comma becomes '.' so the invariant-culture parse accepts it. A second
                    // separator throws, so "1.2.3" fails.
                    sbNumber.Append('.');
                    if (!point)
                        point = true;
                    else
                        throw new FormatException("Nepodporovaný formát");
                }
                else if (Char.IsLetter(c))  //ked to nie je cislo ani ciarka, musi to byt jednotka
                {
                    // A prefix letter counts only at the start of a word, so the m of ohm is not milli.
                    if (units.Contains(c) && (i == 0 || !Char.IsLetter(chars[i - 1])))
                        sbUnits.Append(c);

                    // The first letter also acts as the decimal point. For "4k7" the number text
                    // grows 4 → "4." → "4.7", and the prefix is 'k'.
                    if (!point)
                    {
                        sbNumber.Append('.');
                        point = true;
                    }
                }
            }

            if (sbUnits.Length > 0)
            {
                // Only the first prefix counts, so "1k2M" keeps 'k'.
                unitValue.multiple = sbUnits[0];
            }

            // The trailing '0' lets "10k" parse: "10." becomes "10.0".
            if (point)
                sbNumber.Append('0');


            try
            {
                unitValue.BaseValue = Double.Parse(sbNumber.ToString(), System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.NumberFormatInfo.InvariantInfo);
            }
            catch (Exception)
            {
                // Text that will not parse, such as a lone "-", gives 0 rather than NaN.
                unitValue.BaseValue = 0.0;
            }

            return unitValue;
        }
    }
}

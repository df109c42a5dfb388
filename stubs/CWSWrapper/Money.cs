// Stand-in for the CWSWrapper library, and for the terminal server, card reader, printer and
// payment gateway behind it: it connects to nothing and keeps its state in memory. See README.md.
using System;
using Newtonsoft.Json;

namespace CWSWrapper
{
    public class Money
    {
        // Amount in minor units (cents)
        public long value;
        public string currencyCode;

        // False where the amount text was not a whole number of minor units
        internal readonly bool m_IsWholeNumber = true;

        // For the copies the program gets
        [JsonConstructor]
        private Money()
        {
        }

        public Money(CurrencyCode currency, string minorUnits)
        {
            currencyCode = currency.ToString();
            m_IsWholeNumber = long.TryParse(minorUnits, out value);
        }

        public Money(CurrencyCode currency, long minorUnits)
        {
            currencyCode = currency.ToString();
            value = minorUnits;
        }

        public long getAmountInMinorUnits()
        {
            return value;
        }

        // Unknown text gives the default currency, USD
        public static CurrencyCode CurrencyCodefromString(string currency)
        {
            CurrencyCode code;

            return Enum.TryParse(currency, true, out code) ? code : CurrencyCode.USD;
        }

        internal static Money Of(string currency, long minorUnits)
        {
            return new Money(CurrencyCodefromString(currency), minorUnits);
        }
    }
}

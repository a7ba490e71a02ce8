/*
 * Turns an ISO 4217 currency code into its display symbol through a fixed table, looked up in
 * upper case; codes missing from the table come back as given.
 */
using System.Collections.Generic;

namespace Alvario.Crypto
{
    /// <summary>
    /// ISO 4217 currency code -> currency symbol.
    /// </summary>
    public static class CurrencyList
    {
        /// <summary>
        /// Some symbols are shared, e.g. JPY and CNY both map to "¥", so a symbol can't be mapped
        /// back to one code.
        /// </summary>
        private static readonly Dictionary<string, string> Symbols = new Dictionary<string, string>
        {
            { "EUR", "€" },
            { "USD", "$" },
            { "GBP", "£" },
            { "JPY", "¥" },
            { "CNY", "¥" },
            { "CHF", "CHF" },
            { "PLN", "zł" },
            { "HUF", "Ft" },
            { "RON", "lei" },
            { "SEK", "kr" },
            { "NOK", "kr" },
            { "DKK", "kr" },
            { "CZK", "Kč" },
            { "RUB", "₽" },
            { "TRY", "₺" },
            { "INR", "₹" },
            { "KRW", "₩" },
            { "BRL", "R$" },
            { "CAD", "CA$" },
            { "AUD", "A$" },
            { "MXN", "MX$" }
        };

        /// <summary>
        /// The symbol of the currency; the code itself when no symbol is known.
        /// </summary>
        public static string GetSymbol(string isoCurrencyCode)
        {
            if (string.IsNullOrEmpty(isoCurrencyCode))
            {
                return string.Empty;
            }

            string symbol;
            // E.g. "usd" finds "$", while an unknown "xyz" is returned unchanged, still in lower
            // case.
            return Symbols.TryGetValue(isoCurrencyCode.ToUpperInvariant(), out symbol) ? symbol : isoCurrencyCode;
        }
    }
}

/*
 * String forms of score values for exchange: a note without a value gives an empty string,
 * otherwise its current-culture text, while an index always uses invariant-culture formatting.
 */
using System.Globalization;
using Quavelix.Domain.Models;

namespace Quavelix.Domain.Exchange
{
    public static class ExchangeExtension
    {
        public static string GetSecuredStringValue(this Note note)
        {
            if (!note.Value.HasValue)
            {
                return string.Empty;
            }
            return note.Value.ToString();
        }

        public static string GetSecuredStringValue(this Indice indice)
        {
            return indice.Value.ToString(CultureInfo.InvariantCulture);
        }
    }
}

/*
 * Contract for reading and setting the CultureInfo that the app uses.
 */
using System.Globalization;

namespace zenvevan.Core.Interfaces
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);
    }
}

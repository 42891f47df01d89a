/*
 * Declares the language choices, numbered from Default at zero to four.
 */
namespace Ashita.Classes
{
    public enum Languages
    {
        Default = 0,
        Japanese = 1,
        English = 2,
        EuropeanFR = 3,
        EuropeanDE = 4
    }
}

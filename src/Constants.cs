using System;

namespace DrameTec.TextMenu
{
    /// <summary>
    /// Version numbers of this release, read by TextMenu.ComponentVersion.
    /// </summary>
    public class Constants
    {
        public const int version_year = 2026;
        public const int version_month = 12;
        public const int version_number = 1;
    }
}

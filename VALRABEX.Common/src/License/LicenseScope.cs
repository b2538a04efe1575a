/*
 * Flag values for licence scope; None is zero, others combine bitwise.
 */
using System;

namespace VALRABEX.Common.License
{
    [Flags]
    public enum LicenseScope
    {
        None = 0,
        Exchange = 1,
        Sugar = 2
    }
}

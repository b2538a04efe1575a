/*
 * Exception type whose only data is the message given to its constructor.
 */
using System;

namespace VALRABEX.Common.Sync
{
    public class ConversionException  : Exception {
        public ConversionException(string txt)
            : base(txt)
        {

        }
    }
}

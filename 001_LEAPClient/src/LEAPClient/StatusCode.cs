/*
 * Byte codes of the wire format: 0, 1, 5 and 9 mark a plain value, an array, an array entry and a
 * stream, while 3 and 4 are the null flags placed before each payload.
 */
using System;

namespace LEAPClient
{

    public class StatusCode
    {
        public static Byte isObjectArray = 1;
        public static Byte isNotObjectArray = 0;
        public static Byte isNull = 3;
        public static Byte isNotNull = 4;
        public static Byte isArrayEntry = 5;
        public static Byte isStream = 9;

    }
}

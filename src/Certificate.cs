/*
 * Holds a certificate's serialnumber, user and cspname as serializable string properties.
 */
using System;

namespace OC_OSOutlookAdd_In
{
    [Serializable()]
    public class Certificate
    {
        public string serialnumber { get; set; }

        public string user { get; set; }

        public string cspname { get; set; }
    }
}

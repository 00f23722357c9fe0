using System;
using System.Collections.Generic;

namespace OutlookAddIn_VSTO.Models
{
    /// <summary>
    ///   Class for IP List Type
    /// </summary>
    public class IpListType
    {
        #region Properties           

        /// <summary>
        ///   Ip List Type containing IP subnet
        /// </summary>
        public List<string> IpList { get; set; } = new List<string>();

        #endregion



        #region Constructor

        /// <summary>
        ///   IpListType generic constructor
        /// </summary>
        public IpListType()
        {

        }

        /// <summary>
        ///   IpListType constructor given ipRange
        /// </summary>
        public IpListType(dynamic ipRange)
        {
            // The input must be indexable with at least two entries, each exposing a Value member;
            // both are resolved at runtime, so a shorter or differently shaped input throws here
            // rather than at compile time.
            IpList.Add(Convert.ToString(ipRange[0].Value));
            // The second entry is the upper bound, so IpList keeps lower then upper in that order.
            IpList.Add(Convert.ToString(ipRange[1].Value));
        }

        #endregion
    }
}

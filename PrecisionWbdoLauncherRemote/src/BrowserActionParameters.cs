/*
 * Builds the argument strings and the order list that go with browser actions. The string builders
 * put fixed separators between fields: '|' and ',' for order filters, '~' inside one wholesale
 * commitment, and '!' and '|' for the whole commitment list.
 */
using System.Collections.Generic;
using Precision.Common;

namespace Precision.WbdoLauncher.Remote
{
    public static class BrowserActionArguments
    {
        /// <summary>
        /// Puts the column name, a '|', and then the values joined with ','. For example,
        /// OrderGridColumnNames.OrderStatus with "Saved" and "Unscheduled-Clean" gives
        /// "OrderGrid_status|Saved,Unscheduled-Clean".
        /// </summary>
        public static string GetFilterOrdersActionParameters(string filterColumnName, params string[] filterValues)
        {
            return $"{filterColumnName}|{filterValues.StringJoin(",")}";
        }

        /// <summary>
        /// Builds one commitment entry as code~name~commitment. These entries are the inputs to
        /// CommitWholesaleActionParameters.
        /// </summary>
        public static string CommitWholesaleAction_Commitment_Parameters(string featureCode, string featureName, string commitment)
        {
            return $"{featureCode}~{featureName}~{commitment}";
        }

        /// <summary>
        /// The vehicle name, then '!', then the commitment entries joined with '|'. An example is
        /// "V1!C1~N1~X|C2~N2~Y".
        /// </summary>
        public static string CommitWholesaleActionParameters(string wholesaleVehicleName, params string[] commitments)
        {
            return $"{wholesaleVehicleName}!{commitments.StringJoin("|")}";
        }
    }
    
    public class SelectOrdersArguments
    {
        public List<OrderDetail> Orders { get; init; } = new();

        /// <summary>
        /// Adds an entry on every call, so calling it twice with the same ids lists the order
        /// twice.
        /// </summary>
        public void AddOrder(string cvosId, string orderNumber)
        {
            Orders.Add(new OrderDetail
            {
                CvosOrderRefId = cvosId,
                OrderNumber = orderNumber
            });
        }

        public class OrderDetail
        {
            /// <summary>
            /// Starts false, and AddOrder leaves it that way.
            /// </summary>
            public bool Found { get; set; }
            public string CvosOrderRefId { get; init; } = string.Empty;
            public string OrderNumber { get; init; } = string.Empty;
        }
    }
}

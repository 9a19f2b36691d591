/*
 * Grid column identifiers and status option texts, used as the column name and values when
 * building filter arguments for FilterOrdersAction.
 */
namespace Precision.WbdoLauncher.Remote
{
    public static class OrderGridColumnNames
    {
        public const string OrderNumber = "OrderGrid_orderNo";
        public const string OrderStatus = "OrderGrid_status";
        public const string CvosID = "OrderGrid_cvosOrderReference";
        public const string CheckColumn = "OrderGrid_checkCol";
        
        /// <summary>
        /// Display texts for status filtering, not column ids.
        /// </summary>
        public const string StatusOption_ScheduledToDay = "Scheduled To Day";
        public const string StatusOption_ScheduledToWeek = "Scheduled To Week";
        public const string StatusOption_UnScheduled = "Unscheduled-Clean";
        public const string StatusOption_Saved = "Saved";
    }
}

/*
 * Constant action names that go into the ActionName of each queued browser action, either through
 * BrowserActions.AddAction or through RemoteRequest.AddAction.
 */
namespace Precision.WbdoLauncher.Remote
{
    public static class BrowserActionNames
    {
        /// <summary>
        /// RemoteRequest's static close helpers send this action alone, with an empty dealer code.
        /// </summary>
        public const string CloseBrowser = "CloseBrowser";
        public const string NavigateToVehicleAction = "NavigateToVehicleAction";
        public const string NavigateToWholesaleVehicleAction = "NavigateToWholesaleVehicleAction";
        public const string SelectOrderTypeAction = "SelectOrderTypeAction";
        public const string LoginConcepsAction = "LoginConcepsAction";
        public const string NavigateToVOCPChat = "NavigateToVOCPChat";
        public const string SelectOrdersAction = "SelectOrdersAction";
        public const string ClickOrderAction = "ClickOrderAction";
        public const string FilterOrdersAction = "FilterOrdersAction";
        public const string CommitWholesaleAction = "CommitWholesaleAction";
    }
}

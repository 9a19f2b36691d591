/*
 * Holds the message that RemoteRequest serializes to JSON and writes to the launcher pipe. It
 * carries a dealer code, the actions in the order they were added, and an optional name for a
 * reply pipe.
 */
using System.Collections.Generic;
using Precision.Common;

namespace Precision.WbdoLauncher.Remote
{
    public class BrowserActions
    {
        public string DealerCode { get; set; } = string.Empty;
        public List<Action> Actions { get; set; } = new();
        /// <summary>
        /// If this is empty, RemoteRequest does not wait for a reply. If it is set, RemoteRequest
        /// listens on a pipe with this name.
        /// </summary>
        public string ResponsePipeName { get; set; } = string.Empty;
        
        /// <summary>
        /// If no arguments are given, Arguments stays null. RemoteRequest.AddAction passes an empty
        /// string instead.
        /// </summary>
        public void AddAction(string name, string? arguments = null)
        {
            var action = new Action {
                ActionName = name,
                Arguments = arguments
            };
            Actions.Add(action);
        }

        public class Action
        {
            public string ActionName { get; set; } = string.Empty;
            public string? Arguments { get; set; }
        }
    }
}

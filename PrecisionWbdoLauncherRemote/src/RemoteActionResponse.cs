/*
 * The reply that RemoteRequest reads back from the reply pipe as a single JSON line.
 */
using System.Collections.Generic;
using Precision.Common;

namespace Precision.WbdoLauncher.Remote
{
    public class RemoteActionResponse
    {
        /// <summary>
        /// A new response counts as a success, because ErrorMessage starts empty. Any non-empty
        /// message makes it a failure.
        /// </summary>
        public bool Success => ErrorMessage.IsNullOrEmpty();

        public string ErrorMessage { get; set; } = string.Empty;

        public Dictionary<string, string> Data { get; set; } = new();

        /// <summary>
        /// If the key already exists, its value is overwritten instead of throwing.
        /// </summary>
        public void AddData(string key, string value)
        {
            if (Data.ContainsKey(key))
            {
                Data[key] = value;
                return;
            }
            Data.Add(key, value);
        }

        /// <summary>
        /// Returns an empty string for a missing key, so a missing key and an empty value look the
        /// same.
        /// </summary>
        public string GetData(string action)
        {
            return Data.ContainsKey(action) ? Data[action] : string.Empty;
        }
    }

}

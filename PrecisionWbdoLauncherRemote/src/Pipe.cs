/*
 * Names the launcher's request pipe and the prefix used for per-request reply pipes.
 */
using System.IO.Pipes;
using System.Text.Json;
using Precision.Common;

namespace Precision.WbdoLauncher.Remote
{
    public class Pipe
    {
        public const string Name = "PrecisionWbdoLogin";
        public const string ResponseName = "LauncherResponse";
    }
}

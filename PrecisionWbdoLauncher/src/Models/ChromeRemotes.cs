/*
 * Data shapes for a timestamped list of versions, each carrying a revision and a list of
 * chromedriver download URLs, one per platform entry; they hold values only and have no behavior.
 */
namespace Precision.WbdoLauncher.Models
{
    using System;
    using System.Collections.Generic;

    public class ChromeRemotes
    {
        public DateTime timestamp { get; set; }

        public List<Version> versions { get; set; }
    }

    public class Version
    {
        public string version { get; set; }

        public string revision { get; set; }

        public Downloads downloads { get; set; }
    }

    public class Downloads
    {
        public List<Chromedriver> chromedriver { get; set; }
    }

    public class Chromedriver
    {
        public string platform { get; set; }

        public string url { get; set; }
    }
}

using OpenQA.Selenium;
using Serilog;

namespace Precision.WbdoLauncher.Wholesale;

/// <summary>
/// Enters commitment (and, when needed, demand) figures for each feature code on the wholesale
/// page, then clicks Approve.
/// </summary>
internal class CommitWholesaleAction : IBrowserAction
{
    private readonly ILogger log;

    public CommitWholesaleAction()
    {
        log = Log.ForContext<CommitWholesaleAction>();
    }
    public string PerformAction(IWebDriver driver, string arguments)
    {
        // Make sure the grid has finished loading before we start trying to click buttons. This may be overkill because I don't think this
        // page has a grid, but it doesn't hurt to check.
        Wholesale.Helpers.WaitWhileWholesaleIsBusy(driver);

        var args = new CommitWholesaleActionArgs(arguments);

        // Copy of the parsed entries; each one found on the page is removed, so whatever remains
        // at the end was not matched.
        var unmatchedEntries = args.Commitments.ToList();

        // We need to know if the demand count has already been entered here or not
        var skipDemandCount = DoesDemandScoreAlreadyExist(driver);

        foreach (var entry in args.Commitments)
        {
            if (TryUpdateCommitment(driver, entry, skipDemandCount))
            {
                unmatchedEntries.Remove(entry);
            }
        }

        // Any unmatched entry aborts before Approve, so a partial set of figures is never
        // approved.
        if (unmatchedEntries.Count > 0)
        {
            throw new BrowserActionException(
                "Some entities could not be found.",
                true,
                nameof(PerformAction)
            );
        }

        CommitChanges(driver);

        return string.Empty;
    }

    /// <summary>
    /// True only when the free demand mix total already reads 100%, in which case the demand column
    /// is left as it is.
    /// </summary>
    private bool DoesDemandScoreAlreadyExist(IWebDriver driver)
    {
        if (driver.TryGetElement(By.Id("total-free-demand-mix-percent"), out var scoreElement))
        {
            return scoreElement.Text.Contains("100%");
        }

        return false;
    }

    private bool TryUpdateCommitment(
        IWebDriver driver,
        CommitmentEntry entry,
        bool skipDemandCount
    )
    {
        // The feature code is used as the id of a table cell; its row's inputs follow that cell,
        // the first being commitment and the second demand.
        if (driver.IsElementPresent(By.CssSelector($"td[id='{entry.FeatureCode}']")))
        {
            var allInputs = driver
                .FindElement(By.Id(entry.FeatureCode))
                .FindElements(By.XPath("following-sibling::td//input"))
                .ToList();
            var commitmentInput = allInputs.ElementAtOrDefault(0);

            if (commitmentInput == null)
            {
                return false;
            }

            commitmentInput.Clear();
            commitmentInput.SendKeys(entry.Commitment);

            // Minor optimization. If we have a demand count on the carryover page, then we don't have to
            // calculate it later and we don't have to bother entering it here
            if (!skipDemandCount && allInputs.Count > 1)
            {
                var demandInput = allInputs.ElementAtOrDefault(1);
                if (demandInput is { Enabled: true, Displayed: true })
                {
                    demandInput.Clear();
                    demandInput.SendKeys(entry.Demand);
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Throws BrowserActionException when Approve is missing or disabled, so the user finishes the
    /// approval by hand.
    /// </summary>
    private void CommitChanges(IWebDriver driver)
    {
        try
        {
            Thread.Sleep(100); // Let the old unresponsive tooltips fade away
            var submitButton = driver.FindElement(
                By.XPath("//span[contains(text(), 'Approve')]/ancestor::button")
            );
            if (submitButton.Enabled)
            {
                submitButton.Click();
                Thread.Sleep(100); // Just in case everything turns into a busy indicator
                Wholesale.Helpers.WaitWhileWholesaleIsBusy(driver);
            }
            else
            {
                throw new BrowserActionException(
                    "The 'Approve' button is disabled. Figure out why, fix it, then approve it yourself",
                    true,
                    nameof(CommitChanges)
                );
            }
        }
        catch (NoSuchElementException)
        {
            throw new BrowserActionException(
                "Can't find the 'Approve' button. Just click it yourself!",
                true,
                nameof(CommitChanges)
            );
        }
    }

    private class CommitWholesaleActionArgs
    {
        public CommitmentEntry[] Commitments { get; set; }

        /// <summary>
        /// The wholesale vehicle name comes before '!', then entries separated by '|', fields within
        /// an entry by '~', e.g. "V1!F1~Name~10~12|F2~Other~5".
        /// </summary>
        public CommitWholesaleActionArgs(string arguments)
        {
            Commitments = arguments.Substring(arguments.IndexOf('!') + 1)
                .Split("|")
                .Select(x => new CommitmentEntry(x))
                .ToArray();
        }
    }

    private class CommitmentEntry
    {
        /// <summary>
        /// Needs at least three '~' parts (code, name, commitment) or indexing throws; a fourth
        /// part is the optional demand.
        /// </summary>
        public CommitmentEntry(string dataString)
        {
            var parts = dataString.Split("~");
            FeatureCode = parts[0];
            Name = parts[1];
            Commitment = parts[2];
            if (parts.Length > 3)
            {
                Demand = parts[3];
            }
        }

        public string FeatureCode { get; set; }
        public string Commitment { get; set; }
        public string Demand { get; set; } = string.Empty;
        public string Name { get; set; }
    }
}

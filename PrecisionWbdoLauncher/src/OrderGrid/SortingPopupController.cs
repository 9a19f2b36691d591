using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using Serilog;

namespace Precision.WbdoLauncher.OrderGrid;

/// <summary>
/// Controller for interacting with the sorting popup window.
/// Handles checking/unchecking options, sorting and applying filters.
/// </summary>
public class SortingPopupController
{
  private readonly ILogger log = Log.ForContext<SortingPopupController>();
  private readonly IWebDriver driver;

  // Timing constants
  private const int DEFAULT_WAIT_SECONDS = 10;
  /// <summary>
  /// Pause after toggling 'Select all' so the portal can redraw the checkbox states before the next
  /// step reads or clicks them.
  /// </summary>
  private const int STATE_UPDATE_DELAY_MS = 500; 

  /// <summary>
  /// Set only by OpenSortingPanel; SortColumn dereferences it without a check, so a panel must be
  /// opened first.
  /// </summary>
  private IWebElement? sortingPanel;

  /// <summary>
  /// Initializes a new instance of the SortingPopupController.
  /// </summary>
  /// <param name="driver">The WebDriver instance to use for interactions.</param>
  public SortingPopupController(IWebDriver driver)
  {
    this.driver = driver;
  }

  /// <summary>
  /// Runs the whole filter sequence in a fixed order: the panel must be open before anything inside
  /// it is found, selections are reset before the wanted options are checked, and OK is clicked
  /// last.
  /// </summary>
  public static void FilterOrders(IWebDriver driver, string columnId, params string[] options)
  {
    new SortingPopupController(driver)
      .OpenSortingPanel(columnId)
      .ClearAllSelections()
      .SelectFilters(options)
      .SortAscending()
      .Apply();
  }


  /// <summary>
  /// Opens the sorting/filter panel for a specific column.
  /// </summary>
  /// <param name="columnId">The ID of the column to sort (e.g., "vehicle", "status").</param>
  /// <returns>The controller instance for method chaining.</returns>
  /// <exception cref="BrowserActionException">Thrown when sorting panel cannot be opened.</exception>
  public SortingPopupController OpenSortingPanel(string columnId)
  {
    if (driver.TryGetElement(By.Id(columnId), out var sortingMenu))
    {
      sortingMenu.Click();

      log.Information("Clicked order type filter");

      // Wait for sorting panel to become visible
      WebDriverWait wait = new(driver, TimeSpan.FromSeconds(DEFAULT_WAIT_SECONDS));
      // Throws WebDriverTimeoutException if the panel is not visible within DEFAULT_WAIT_SECONDS,
      // before the lookup below is reached.
      _ = wait.Until(ExpectedConditions.ElementIsVisible(By.Id("sortingPanel")));
      log.Information("Sorting panel is now visible");

      if (driver.TryGetElement(By.Id("sortingPanel"), out var panel))
      {
        this.sortingPanel = panel;
      }
      else
      {
        throw new BrowserActionException("Can't find the Sorting/Filter popup", isCritical: true, "OpenSortingPanel");
      }

      return this;
    }
    else
    {
      // A missing column is treated as critical because nothing else in the chain can run without
      // the panel.
      throw new BrowserActionException($"Can't find column id:'{columnId}'. Please let IT know.", isCritical: true, "OpenSortingPanel");
    }
  }

  /// <summary>
  /// Toggles 'Select all' so that it ends up unchecked (to reset from &lt; 1.0.8.0 filter behaviour).
  /// </summary>
  public SortingPopupController ClearAllSelections()
  {
    // Unselect 'Select all' if currently checked (to reset from < 1.0.8.0 filter behaviour)
    if (driver.TryGetElement(By.Id("sortingPanel"), out var sortingPanel)
      && sortingPanel.TryGetElement(By.CssSelector(".headerDiv .checkbtn"), out var selectAllOptionButton))
    {
      // The first click always toggles; the class check below then decides whether a second click
      // is needed to leave 'Select all' unchecked.
      selectAllOptionButton.Click();
      // GetDomAttribute returns null when the element has no class attribute, in which case
      // Contains throws.
      if (selectAllOptionButton.GetDomAttribute("class").Contains("checkBoxChecked"))
      {
        selectAllOptionButton.Click();
        log.Information("Unchecked 'Select all' option");
        Thread.Sleep(STATE_UPDATE_DELAY_MS);
      }
      else
      {
        log.Information("'Select all' was already unchecked");
      }
    }
    else
    {
      log.Warning("Could not find 'Select all' checkbox");
    }

    return this;
  }


  /// <summary>
  /// Clicks the 'OK' button to apply the filter and close the panel.
  /// </summary>
  /// <exception cref="BrowserActionException">Thrown when OK button cannot be found or clicked.</exception>
  public SortingPopupController Apply()
  {
    // Searched on the whole page rather than inside sortingPanel.
    if (!driver.TryGetElement(By.CssSelector(".sortOk"), out var okButton))
    {
      throw new BrowserActionException("Could not find OK button to apply filter", isCritical: false, "Apply");
    }

    okButton.Click();
    log.Information("Clicked OK button to apply filter");

    WebDriverWait wait = new(driver, TimeSpan.FromSeconds(DEFAULT_WAIT_SECONDS));
    _ = wait.Until(ExpectedConditions.InvisibilityOfElementLocated(By.Id("sortingPanel")));
    log.Information("Filter applied successfully, sorting panel closed");
    return this;
  }


  /// <summary>
  /// Checks the specified filter options.
  /// </summary>
  public SortingPopupController SelectFilters(string[] optionsToSelect)
  {
    log.Information("Selecting options");
    if (driver.TryGetElement(By.Id("sortingPanel"), out var sortingPanel))
    {
      IJavaScriptExecutor js = (IJavaScriptExecutor)driver;
      #region Filter Order Grid
      // The script only checks the wanted options; options already checked and not wanted are left
      // as they are, so the reset in ClearAllSelections is what makes the result exclusive.
      string script = @"
                  console.log('Filtering Orders');
                  const args = Array.from(arguments);
                  const done = args.pop();                 // Selenium callback
                  const want = new Set(args);              // IDs to be checked

                  const sleep = ms => new Promise(r=>setTimeout(r,ms));
                  const selAll = '.sortingPanel .optionsDiv .checkbtn';

                  async function setState(id, shouldBeChecked){
                    let el = document.querySelector(`#${CSS.escape(id)}`);
                    if (!el || !el.matches(selAll)) {
                      console.log('Skip/Not found:', id);
                      return;
                    }
                    const has = (cls, s) => (cls||'').includes(s);
                    const isChecked = has(el.className, 'checkBoxChecked');
                    if (isChecked === shouldBeChecked) {
                      return;
                    }

                    // Click appropriate state; site has delegated handlers on class states
                    console.log('Clicking:', id, '->', shouldBeChecked ? 'check' : 'uncheck');
                    el.dispatchEvent(new MouseEvent('click', {bubbles:true, cancelable:true}));

                    // Wait for flip with re-query to survive re-render
                    const deadline = Date.now() + 1500;
                    while (Date.now() < deadline) {
                      el = document.querySelector(`#${CSS.escape(id)}`) || el;
                      const nowChecked = has(el.className, 'checkBoxChecked');
                      if (nowChecked === shouldBeChecked) break;
                      await sleep(5);
                    }
                    await sleep(5); // let cascading header logic settle
                  }

                  (async () => {
                    // 1) collect current option buttons (not headers)
                    const ids = Array.from(document.querySelectorAll(selAll)).map(e => e.id).filter(Boolean);

                    // 2) ensure desired ones are checked
                    for (const id of ids) if (want.has(id)) await setState(id, true);

                    //// 3) ensure all others are unchecked
                    //for (const id of ids) if (!want.has(id)) await setState(id, false);

                    console.log('Done enforcing exclusivity. Wanted:', [...want]);
                    done(true);
                  })().catch(e => { console.log('Script error:', e); done('ERR:' + e.message); });
";
      #endregion
      
      // Each option ID becomes a separate script argument; the script pops the last argument as
      // Selenium's completion callback, so the IDs must be passed as the params array and not as
      // one nested value.
      object[] scriptArguments = optionsToSelect.ToArray();

      // Blocks until the script calls done or the driver's async script timeout expires; a
      // returned 'ERR:' string is not inspected here.
      js.ExecuteAsyncScript(script, scriptArguments);
      log.Information("Filter selection completed");
      return this;
    }
    else
    {
      // No panel means no selection happens and no error is raised, so the chain continues with
      // the next step.
      return this;
    }
  }

  /// <summary>
  /// Clicks the ascending sort button in the sorting panel.
  /// </summary>
  public SortingPopupController SortAscending()
  {
    return SortColumn(ascending: true);
  }

  /// <summary>
  /// Clicks the descending sort button in the sorting panel.
  /// </summary>
  public SortingPopupController SortDescending()
  {
    return SortColumn(ascending: false);
  }


  private SortingPopupController SortColumn(bool ascending)
  {
    // Throws NullReferenceException if OpenSortingPanel has not run first on this instance.
    if (sortingPanel!.TryGetElement(By.CssSelector(ascending ? "#asc" : "#desc"), out var sortingButton))
    {
      sortingButton.Click();
      
      log.Information("Clicked {SortOrder} sort button", ascending ? "ascending" : "descending");
    }
    else
    {
      log.Warning("Could not find {SortOrder} sort button", ascending ? "ascending" : "descending");
    }

    return this;
  }
}

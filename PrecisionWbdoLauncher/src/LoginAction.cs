/*
 * Logs a Selenium-driven browser in on a thread-pool task, then makes sure the requested dealer
 * code is the active one on the landing page. LoginAsync builds one instance bound to the driver
 * and dealer code and runs three steps in fixed order. LoginShared fills in whichever login form
 * the current URL shows, or navigates to the login host. ProcessLoginResult waits for the landing
 * page's salesCode element and handles the continue link, the error banner and the password-change
 * screen. ActivateDealer then switches the sales code if needed, so it depends on
 * ProcessLoginResult having waited for salesCode.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Precision.Common;
using Serilog;
using SeleniumExtras.WaitHelpers;

namespace Precision.WbdoLauncher;
// Progress toward moving to a framework we can understand, reason about, and debug
internal class LoginAction
{
    /// <summary>
    /// Logger tagged with this class as its source context, which fills the SourceContext slot in
    /// the log output template.
    /// </summary>
    private readonly ILogger log;
    /// <summary>
    /// Target used when the current URL matches neither known login form; the driver goes there and
    /// the method returns without entering credentials.
    /// </summary>
    private const string WBDO_LOGIN_PATH = "https://corp.sts.ford.com";
    /// <summary>
    /// Host fragment matched against the current URL to recognise the password change screen, the
    /// one case where a missing landing page is not treated as failure.
    /// </summary>
    private const string PASSWORD_CHANGE_HOST = "changepassword.ford.com";
    /// <summary>
    /// Pause in milliseconds after navigating to the login host.
    /// </summary>
    private const int WBDO_SLEEP_TIME = 500;

    private readonly IWebDriver _webDriver;
    private readonly string _dealerCode;
    /// <summary>
    /// Exception mapping: a driver "unknown error" becomes UpdateChromeDriverException,
    /// BrowserActionException and other WebDriverExceptions pass through unchanged, and anything
    /// else is wrapped in BrowserActionException.
    /// </summary>
    public static async Task LoginAsync(IWebDriver driver, string dealerCode, string userName, string password)
    {
        await Task.Run(() =>
        {
            try
            {
                var instance = new LoginAction(driver, dealerCode);
                instance.LoginShared(userName, password);
                instance.ProcessLoginResult();
                instance.ActivateDealer();
            }
            catch (WebDriverException wex) when (wex.Message.Contains("unknown error", StringComparison.OrdinalIgnoreCase))
            {
                // The driver exception is kept as the inner exception of the new one so its
                // details survive.
                Log.Error("@LoginAsync: Chrome driver is raising execption", wex.GetErrorMessages());
                throw new UpdateChromeDriverException("Unknown Error in Chrome Driver", wex);
            }
            catch (Exception ex) when (ex is not BrowserActionException && ex is not WebDriverException)
            {
                // Only exceptions that are neither BrowserActionException nor WebDriverException
                // reach this wrap, so login error text from ProcessLoginResult keeps its own
                // message.
                throw new BrowserActionException("Login failed", ex, false, nameof(LoginAsync));
            }
        });
    }


    private LoginAction(IWebDriver driver, string dealerCode)
    {
        log = Log.ForContext<LoginAction>();
        _webDriver = driver;
        _dealerCode = dealerCode;
    }

    /// <summary>
    /// Picks a branch from the current URL. In the first branch a missing field or button throws
    /// NoSuchElementException, which is a WebDriverException and so leaves LoginAsync unwrapped.
    /// </summary>
    private void LoginShared(string userName, string password)
    {
        string url = _webDriver.Url;
        if (url.Contains("https://www.wslb2b.ford.com/login.cgi"))
        {
            IWebElement webloginUserIdInput = _webDriver.FindElement(By.Id("FSNloginUserIdInput"));
            IWebElement webloginPasswordInput = _webDriver.FindElement(By.Id("FSNloginPasswordInput"));

            webloginUserIdInput.Clear();
            webloginUserIdInput.SendKeys(userName);

            webloginPasswordInput.Clear();
            webloginPasswordInput.SendKeys(password);

            // Two submit buttons are clicked in turn; if the first click navigates away, the
            // second lookup throws.
            _webDriver.FindElement(By.XPath("//input[@type='SUBMIT']")).Click();
            _webDriver.FindElement(By.XPath("//input[@name='SubmitButton']")).Click();
        }
        else if (url.Contains("corp.sts") || url.Contains("faust.idp.ford.com"))
        {
            // Any failure in this branch is logged and swallowed; ProcessLoginResult then decides
            // from the resulting page whether the login worked.
            try
            {
                //If the user is at the list of login options, click on the 'dealer' option
                if (_webDriver.IsElementPresent(By.XPath("//div[@class='idp' and @tabindex='1']")))
                {
                    log.Information("Finding and clicking 'Dealer, Supplier, Other Login' Button...");

                    log.Information("Finding and clicking dealer supplier link...");
                    _webDriver.FindElement(By.XPath("//div[@class='idp' and @tabindex='1']")).Click();
                }

                //Enter the username
                log.Information("Finding and populating 'userName' field...");
                // Waits up to 10 seconds for the field to be visible; a timeout throws and lands
                // in the catch below.
                var userNameField = new WebDriverWait(_webDriver, new TimeSpan(0, 0, 10))
                    .Until(ExpectedConditions.ElementIsVisible(By.Id("userName")));

                userNameField.Clear();
                userNameField.SendKeys(userName);

                // Username and password are on separate pages, so the password field only appears
                // after this Next click.
                _webDriver.FindElement(By.XPath("//input[@type='submit' and @value='Next']")).Click();

                //Enter the password
                log.Information("Finding and populating 'password' field...");
                var passwordField = new WebDriverWait(_webDriver, new TimeSpan(0, 0, 10))
                    .Until(ExpectedConditions.ElementIsVisible(By.Id("password")));

                passwordField.Clear();
                passwordField.SendKeys(password);

                //Click Login
                log.Information("Finding and clicking 'Login' Button...");
                _webDriver.FindElement(By.XPath("//input[@type='submit' and @value='Login']")).Click();
            }
            catch (Exception)
            {
                log.Information("Couldn't find 'Login' button.  Skipping...");
            }
        }
        else
        {
            _webDriver.Navigate().GoToUrl(WBDO_LOGIN_PATH);
            Thread.Sleep(WBDO_SLEEP_TIME);
        }

    }

    /// <summary>
    /// Success means salesCode becomes visible within 5 seconds. On timeout the page is checked in
    /// order: continue link, error banner, then the password-change host. Reaching that host
    /// returns normally.
    /// </summary>
    private void ProcessLoginResult()
    {
        // Wait for a while after the login.  
        //For the "update your password soon" scenario, it takes more than 4 seconds to redirect to the main page
        try
        {
            _ = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(5)).Until(ExpectedConditions.ElementIsVisible(By.Id("salesCode")));
        }
        catch (Exception)
        {

            // Clicking continue and calling the method again gives the landing page a fresh
            // 5-second wait.
            if (_webDriver.IsElementPresent(By.Id("lnkcontinue")))//notifies that password is soon to expire
            {
                log.Information("Optional 'Continue' link found.");
                _webDriver.FindElement(By.Id("lnkcontinue")).Click();
                ProcessLoginResult();//reprocesss the login skipping the (lnkcontinue) step
            }
            else if (_webDriver.IsElementPresent(By.CssSelector(".clsloginerror")))
            {
                var error = _webDriver.FindElement(By.CssSelector(".clsloginerror"));
                log.Error("Login failed: {reason}", error.Text);

                // The page's own error text goes into the message, which reaches the caller
                // unwrapped.
                throw new BrowserActionException("Login failed: " + error.Text);
            }
            // Only the password change screen goes on to dealer activation without the landing page.
            else if (!_webDriver.Url.Contains(PASSWORD_CHANGE_HOST))
            {
                // Any page other than the password-change host at this point is a failure.
                throw new BrowserActionException("Login failed: the WBDO landing page did not appear");
            }
        }
    }

    /// <summary>
    /// Containment test, case-insensitive: dealer code "ab12" matches salesCode text "Dealer AB12 -
    /// Main". If no list entry matches, nothing changes and no error is raised.
    /// </summary>
    private void ActivateDealer()
    {
        try
        {
            var salesCode = _webDriver.FindElement(By.Id("salesCode")).Text;
            if (!salesCode.Contains(_dealerCode, StringComparison.OrdinalIgnoreCase))
            {
                var list = _webDriver.FindElements(By.ClassName("SCListCont")).ToArray();
                // innerHTML is searched, so the code can match anywhere in the entry's markup, not
                // just its visible text.
                var matchingElement = list.FirstOrDefault(x => x.GetAttribute("innerHTML").Contains(_dealerCode, StringComparison.OrdinalIgnoreCase));
                if (matchingElement != null)
                {
                    var salesCodeLink = _webDriver.FindElement(By.Id("salesCodeLink"));
                    var jsExecutor = (IJavaScriptExecutor)_webDriver;
                    // Clicks go through JavaScript: open the sales-code list via its link, click
                    // the matching entry, then dispatch a bubbling dblclick on it. Nothing waits
                    // afterwards for salesCode to change.
                    jsExecutor.ExecuteScript("arguments[0].click();", salesCodeLink);
                    jsExecutor.ExecuteScript("arguments[0].click();", matchingElement);
                    jsExecutor.ExecuteScript("var evt = new MouseEvent('dblclick', { 'bubbles': true, 'cancelable': true, 'view': window }); arguments[0].dispatchEvent(evt);", matchingElement);
                }
            }
        }
        catch (Exception)
        {
            // assuming its the password reset screen
            if (_webDriver.Url.Contains(PASSWORD_CHANGE_HOST)) // Canada
            {
                // On the password-change screen salesCode is missing and FindElement throws; that
                // is accepted here and the login ends without dealer activation.
                log.Information("On pw change screen. Abandoning further login/navigation");
            }
            else
            {
                // Rethrow keeps the stack; LoginAsync then wraps it unless it is a driver or
                // BrowserActionException.
                throw;
            }
        }
    }
}

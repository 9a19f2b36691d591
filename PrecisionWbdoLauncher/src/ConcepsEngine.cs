/*
 * Drives a browser session into a hosted terminal page and then into the native file dialog that
 * page opens, so a macro file on disk can be imported. NavigateToConceps loads ConcepsURL, handles
 * an optional sign-in choice, waits for the terminal page, opens its playback window and switches
 * the driver to it. UploadMacrosForMultiple runs after that: it clicks import, then walks the
 * desktop UI Automation tree from the Macros window down to the file name edit box and fills it
 * from MacroPath. AllChildren and Element_SetValue are the tree and value helpers for that walk.
 * TimeOut bounds each Selenium wait in seconds, and SleepTime is the pause in milliseconds before
 * polls and between retries.
 */
using Microsoft.EntityFrameworkCore;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Precision.WbdoLauncher.Data;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Automation;
using System.Windows.Forms;
using static SeleniumExtras.WaitHelpers.ExpectedConditions;

namespace Precision.WbdoLauncher
{
    public class ConcepsEngine
    {
        #region Fields

        private readonly ILogger log;
        private readonly DbContextOptions<LocalDataContext> _dbOptionsPac;
        private int timesTried;

        readonly string ConcepsURL;
        readonly string MacroPath;
        /// <summary>
        /// Seconds given to each WebDriverWait; a wait that runs out throws
        /// WebDriverTimeoutException.
        /// </summary>
        readonly int TimeOut;
        readonly int SleepTime;

        #endregion Fields

        #region Constructors

        internal ConcepsEngine(DbContextOptions<LocalDataContext> dbOptionsPac, string concepsURL, string macroPath, int timeOutInSeconds, int sleepTimeInMilliseconds)
        {
            log = Log.ForContext<ConcepsEngine>();
            _dbOptionsPac = dbOptionsPac;

            ConcepsURL = concepsURL;
            MacroPath = macroPath;
            TimeOut = timeOutInSeconds;
            SleepTime = sleepTimeInMilliseconds;
        }

        /// <summary>
        /// Builds an engine that leaves ConcepsURL, MacroPath and the context options null;
        /// NavigateToVOCPChat, which reads none of them, is the call made on such an instance here.
        /// </summary>
        internal ConcepsEngine( int timeOutInSeconds, int sleepTimeInMilliseconds)
        {
            log = Log.ForContext<ConcepsEngine>();            

            TimeOut = timeOutInSeconds;
            SleepTime = sleepTimeInMilliseconds;
        }
        #endregion Constructors

        #region Methods

        public void NavigateToConceps(IWebDriver driver)
        {
            driver.Navigate().GoToUrl(ConcepsURL);
            var wait = new WebDriverWait(driver, TimeSpan.FromSeconds(TimeOut));
            // Fixed pause before driver.Url is read, so a redirect to the sign-in authorize page
            // has time to happen; the wait object is only used after the optional click.
            Thread.Sleep(SleepTime);
            // On that page the identity-provider entry with tabindex 2 is clicked; otherwise
            // control goes straight to waiting for the terminal page.
            if (driver.Url.Contains("https://corp.sts.ford.com/adfs/oauth2/authorize?"))
            {
                driver.FindElement(By.XPath("//div[@class='idp' and @tabindex='2']")).Click();
            }
            //LOG IN...
            wait.Until(UrlContains("https://www.fmcdealervt3270.ford.com/w2h/WEB2AJAX.htm+IMS2"));
            // Waits up to TimeOut seconds for the playback toolbar button, after the URL wait
            // above has confirmed the terminal page; either wait throws on expiry.
            wait.Until(ElementIsVisible(By.Id("toolbar-playback")));

            IWebElement playbackform = driver.FindElement(By.Id("toolbar-playback"));
            wait.Until(ElementToBeClickable(playbackform));
            playbackform.Click();

            // Moves the driver to the last handle in WindowHandles, which after the playback click
            // is where UploadMacrosForMultiple looks for the import button.
            driver.SwitchTo().Window(driver.WindowHandles.Last());
        }

        public void NavigateToVOCPChat(IWebDriver driver)
        {
            driver.Navigate().GoToUrl("https://www.fmcdealer.dealerconnection.com/content/fmcdealer/en/us/Help/vopcchatlaunch.html");
        }

        /// <summary>
        /// Expects the driver to be on the window NavigateToConceps switched to, and reads only the
        /// dealer key of idpVals. Clicking import opens a native dialog outside the browser, so the
        /// rest works through UI Automation: each element is looked up under the one found before
        /// it.
        /// </summary>
        internal void UploadMacrosForMultiple(IWebDriver driver, KeyValuePair<Dealer, Dictionary<string, string>> idpVals)
        {

            Dealer dealer = idpVals.Key;

            WebDriverWait wait = new (driver, TimeSpan.FromSeconds(TimeOut));

            IWebElement import = driver.FindElement(By.XPath("//button[@id='import']"));
            wait.Until(ElementToBeClickable(import));
            import.Click();


            AutomationElement fileDialog = null;
            AutomationElement macrosWindow = null;
            AutomationElement comboboxex = null;
            AutomationElement combobox = null;
            AutomationElement saveAsEditBox = null;


            // Tries start at 1 and the loop stops at 11, giving at most ten attempts. First throws
            // when no top-level window name contains Macros; the exception is caught and retried.
            // If all attempts fail the element stays null, and AllChildren then throws
            // ArgumentNullException inside each later loop, which those catch blocks also absorb.
            int windowTries = 1;
            do
            {
                try
                {
                    macrosWindow = AllChildren(AutomationElement.RootElement).First(x => x.Current.Name.Contains("Macros"));
                    if (macrosWindow != null)
                        break;
                    windowTries++;
                    System.Threading.Thread.Sleep(SleepTime);
                }
                catch (Exception ex)
                {
                    windowTries++;
                    System.Threading.Thread.Sleep(SleepTime);
                }
            } while (macrosWindow == null && windowTries < 11);

            int dialogTries = 1;
            do
            {
                try
                {
                    // Single throws on zero or several children of class #32770, the standard
                    // Win32 dialog class, so a match must be unique before the loop ends.
                    fileDialog = AllChildren(macrosWindow).Single(x => x.Current.ClassName == "#32770");
                    if (fileDialog != null)
                        break;
                    dialogTries++;
                    System.Threading.Thread.Sleep(SleepTime);
                }
                catch (Exception ex)
                {
                    dialogTries++;
                    System.Threading.Thread.Sleep(SleepTime);
                }
            } while (fileDialog == null && dialogTries < 11);

            // The walk descends file dialog, ComboBoxEx32, ComboBox, then Edit, the dialog's file
            // name entry box; each level uses Single, so the same uniqueness rule applies.
            int comboBoxExTries = 1;
            do
            {
                try
                {
                    comboboxex = AllChildren(fileDialog).Single(x => x.Current.ClassName == "ComboBoxEx32");
                    if (comboboxex != null)
                        break;
                    comboBoxExTries++;
                    System.Threading.Thread.Sleep(SleepTime);
                }
                catch (Exception ex)
                {
                    comboBoxExTries++;
                    System.Threading.Thread.Sleep(SleepTime);
                }
            } while (comboboxex == null && comboBoxExTries < 11);

            int comboBoxTries = 1;
            do
            {
                try
                {
                    combobox = AllChildren(comboboxex).Single(x => x.Current.ClassName == "ComboBox");
                    if (combobox != null)
                        break;
                    comboBoxTries++;
                    System.Threading.Thread.Sleep(SleepTime);
                }
                catch (Exception ex)
                {
                    comboBoxTries++;
                    System.Threading.Thread.Sleep(SleepTime);
                }
            } while (combobox == null && comboBoxTries < 11);

            int editBoxTries = 1;
            do
            {
                try
                {
                    saveAsEditBox = AllChildren(combobox).Single(x => x.Current.ClassName == "Edit");
                    if (saveAsEditBox != null)
                        break;
                    editBoxTries++;
                    System.Threading.Thread.Sleep(SleepTime);
                }
                catch (Exception ex)
                {
                    editBoxTries++;
                    System.Threading.Thread.Sleep(SleepTime);
                }
            } while (saveAsEditBox == null && editBoxTries < 11);

            // Element_SetValue writes through ValuePattern and its false result is not checked.
            // SendKeys.SendWait sends Enter to whichever window has focus, so the dialog must hold
            // focus for the entry to be confirmed. The null-coalescing keeps a null MacroPath from
            // reaching SetValue.
            Element_SetValue(saveAsEditBox, MacroPath ?? "");
            SendKeys.SendWait("{Enter}");

            Element_SetValue(saveAsEditBox, "MultipleDealerMacros.json");
            SendKeys.SendWait("{Enter}");

            // Returns the driver to the first handle in WindowHandles once the dialog has been
            // answered.
            driver.SwitchTo().Window(driver.WindowHandles.FirstOrDefault());
        }

        /// <summary>
        /// Returns false and leaves the control unchanged when it does not support ValuePattern; a
        /// null control throws NullReferenceException from the instance call.
        /// </summary>
        public static bool Element_SetValue(AutomationElement control, string value)
        {
            if (control.TryGetCurrentPattern(ValuePattern.Pattern, out object p))
            {
                (p as ValuePattern).SetValue(value);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Lists only immediate children, using the raw view, so elements hidden from the control
        /// and content views are included too. It takes the first child, then calls GetNextSibling
        /// on the last element added until it returns null. For a window with three children that
        /// is one GetFirstChild call plus three sibling calls, the last one returning null. An
        /// element with no children gives an empty list, and a null argument throws
        /// ArgumentNullException.
        /// </summary>
        public static List<AutomationElement> AllChildren(AutomationElement automationElement)
        {
            if (automationElement == null)
                throw new ArgumentNullException("automationElement");

            var firstChild = TreeWalker.RawViewWalker.GetFirstChild(automationElement);

            if (firstChild == null)
            {
                return new List<AutomationElement>();
            }

            var list = new List<AutomationElement> { firstChild };

            int i = 0;
            AutomationElement sibling;
            while ((sibling = TreeWalker.RawViewWalker.GetNextSibling(list[i])) != null)
            {
                list.Add(sibling);
                i++;
            }

            return list;
        }
        #endregion Methods
    }
}

/*
 * Implements a browser action that opens the terminal page, builds a JSON file of login macros for
 * the requested dealers and imports it through the page. PerformAction turns the pipe-separated
 * argument into Dealer rows. ParseAndSetIDPValues reads the IDP settings and sheet values and
 * parses one dictionary per active dealer. CreateAndSaveMacros writes the macros to macroPath, and
 * ConcepsEngine then uploads that same path. Driver errors whose message contains "unknown error"
 * become UpdateChromeDriverException, and other failures except BrowserActionException and
 * WebDriverException are wrapped as a login failure.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Precision.Common;
using Precision.WbdoLauncher.Data;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Precision.WbdoLauncher
{
    internal class LoginConcepsAction : IBrowserAction
    {
        #region Fields

        private const string CONCEPS_URL = "https://www.fmcdealervt3270.ford.com/w2h/WEB2AJAX.htm+IMS2";
        private const int TIMEOUT = 5;
        private const int SLEEP = 500;
        private readonly ILogger log;
        private readonly DbContextOptions<LocalDataContext> _dbContextOptions;
        private readonly string _dealerCode;
        private IDPSettings[] idpSettings;
        private IList<IList<object>> idpSheetValues;
        private Dictionary<Dealer, Dictionary<string, string>> dealerAndParsedIdp;
        private Dictionary<Dealer, Dictionary<string, string>> currentDealerAndParsedIdp;
        private Dealer[] activeDealers;
        /// <summary>
        /// Both paths sit under the user's local application data; macroPath is the file
        /// CreateAndSaveMacros writes and the path the engine types into the import dialog.
        /// </summary>
        private string macroDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GALMEVAN", "WbdoLauncher");
        private string macroPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GALMEVAN",  "WbdoLauncher", "MultipleDealerMacros.json");
        private ConcepsEngine concepsEngine;

        #endregion Fields

        #region Constructors

        public LoginConcepsAction(DbContextOptions<LocalDataContext> dbContextOptions)
        {
            log = Log.ForContext<LoginConcepsAction>();
            _dbContextOptions = dbContextOptions;
        }
        #endregion Constructors

        #region Methods

        public string PerformAction(IWebDriver driver, string arguments)
        {
            try
            {
                #region Initialize selenium

                ConcepsEngine concepsEngine = new ConcepsEngine(_dbContextOptions, CONCEPS_URL, macroPath, TIMEOUT, SLEEP);

                // Navigation runs before any dealer lookup, so the browser reaches the terminal
                // page even when the arguments match no dealer.
                concepsEngine.NavigateToConceps(driver);

                using LocalDataContext localDataContext = new(_dbContextOptions);

                var indDealers = arguments.Split('|');

                List<Dealer> dealerList = new List<Dealer>();

                // Only the first token decides the mode. One letter or digit followed by four
                // digits (e.g. "A1234|B5678") makes every token a dealer code; otherwise (e.g.
                // "North Motors|South Motors") every token is matched against dealer names. Tokens
                // are compared exactly, so spaces around a pipe prevent a match.
                if (Regex.IsMatch(indDealers[0], @"^[a-zA-Z0-9]\d{4}$"))
                {
                    dealerList = localDataContext.Dealers.Where(x => indDealers.AsEnumerable().Contains(x.DealerCode)).ToList();
                }
                else
                {
                    dealerList = localDataContext.Dealers.Where(x => indDealers.AsEnumerable().Contains(x.DealerName)).ToList();
                }

                // Codes are turned into names here because ParseAndSetIDPValues filters the active
                // dealers by name.
                var dealerNames = dealerList.Select(x => x.DealerName).ToArray();

                ParseAndSetIDPValues(dealerNames, out var dealerAndParsedIdp);
                CreateAndSaveMacros(dealerAndParsedIdp);

                // Picks the first parsed dealer holding both ConcID and ConcPW. With none,
                // FirstOrDefault yields a default pair whose Value is null, which raises the
                // exception below.
                var dealerParsedIdp = dealerAndParsedIdp.FirstOrDefault(x => x.Value.ContainsKey("ConcID") && x.Value.ContainsKey("ConcPW"));
                if (dealerParsedIdp.Value == null) throw new BrowserActionException("No valid dealer found in IDP settings", false, nameof(PerformAction));
                concepsEngine.UploadMacrosForMultiple(driver, dealerParsedIdp);
                return string.Empty;
                #endregion Initialize selenium
            }
            catch (WebDriverException e) when (e.Message.Contains("unknown error", StringComparison.OrdinalIgnoreCase))
            {
                Log.Error("@LoginAsync: Chrome driver is raising execption", e.GetErrorMessages());

                throw new UpdateChromeDriverException("Unknown Error in Chrome Driver", e);
            }
            catch (Exception e) when (e is not BrowserActionException && e is not WebDriverException)
            {
                // Any other failure, such as a database or file error, is wrapped, so callers see
                // BrowserActionException, UpdateChromeDriverException or an unchanged
                // WebDriverException.
                throw new BrowserActionException("Login failed", e, false, nameof(PerformAction));
            }
        }


        /// <summary>
        /// Loads active dealers synchronously by waiting on Result and keeps those whose name is in
        /// dealerNames. The sheet is read once and shared by every per-dealer parse. A dealer whose
        /// parse throws is reported in a message box and left out, so the output can hold fewer
        /// entries than dealerNames, or none. activeDealers, idpSettings and idpSheetValues are
        /// also stored on the instance.
        /// </summary>
        private void ParseAndSetIDPValues(string[] dealerNames, out Dictionary<Dealer, Dictionary<string, string>> dealerAndParsedIdp)
        {
            using LocalDataContext localDataContext = new(_dbContextOptions);
            activeDealers = localDataContext.LoadActiveDealers().Result;

            Dealer[] dealersToProcess = activeDealers.Where(x => dealerNames.Contains(x.DealerName)).ToArray();

            idpSettings = localDataContext.GetIDPSettingsFromSQL();
            idpSheetValues = GoogleFactory.ReadIDPSheet(idpSettings);
            dealerAndParsedIdp = new Dictionary<Dealer, Dictionary<string, string>>();
            foreach (Dealer d in dealersToProcess)
            {
                try
                {
                    dealerAndParsedIdp.Add(d, GoogleFactory.ParseIDPSheet(d.DealerName, idpSheetValues, idpSettings));
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show($"Could not parse IDP for {d.DealerName}" + "\n" + e.Message);
                }
            }
        }

        /// <summary>
        /// Puts every generated login macro into one Macros object and serializes it to macroPath,
        /// creating the folder first; an existing file is overwritten.
        /// </summary>
        private void CreateAndSaveMacros(Dictionary<Dealer, Dictionary<string, string>> dealerAndIDPVals)
        {
            Macros m = new Macros();
            m.macros.AddRange(MacroFactory.CreateMultipleLoginMacros(dealerAndIDPVals).ToArray());
            if(!Directory.Exists(macroDirectory)) 
            {
                Directory.CreateDirectory(macroDirectory);
            }

            File.WriteAllText(macroPath, JsonConvert.SerializeObject(m));
        }
        #endregion Methods
    }
}

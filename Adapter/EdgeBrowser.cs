/*
 * Runs Microsoft Edge through EdgeDriver for EasyTest and clears Edge-specific dialogs through UI
 * Automation. CreateWebDriverCore starts the driver and records the window of the msedge process
 * found among the driver service's descendant processes; every lookup in DoAction starts from that
 * handle. DoAction, exposed through IBrowserAction, handles the Downloads panel across two calls
 * using the dialogShown flag, then dismisses the welcome prompt if it is shown. GetCondition
 * builds the shared search rule: a control type plus a name matched without regard to case.
 */
using DevExpress.EasyTest.Framework;
using DevExpress.ExpressApp.EasyTest.WebAdapter;
using DevExpress.ExpressApp.EasyTest.WebAdapter.Utils;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Edge;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Forms;
using Point = System.Drawing.Point;

namespace DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter
{
    public class EdgeBrowser : WebBrowserBase, IBrowserAction, IChromiumBrowser
    {
        IntPtr browserWindowHandle;
        /// <summary>
        /// Records that the previous DoAction pressed the Downloads panel's Save as button, so the
        /// next call closes the panel instead of pressing the button again.
        /// </summary>
        bool dialogShown;
        protected override IntPtr BrowserWindowHandle
        {
            get { return browserWindowHandle; }
        }

        protected override WebDriver CreateWebDriverCore(string webDriverPath, string browserBinaryPath)
        {
            EdgeOptions edgeOptions = GetEdgeOptions(browserBinaryPath);
            EdgeDriverService service = string.IsNullOrWhiteSpace(webDriverPath) ? EdgeDriverService.CreateDefaultService() : EdgeDriverService.CreateDefaultService(webDriverPath);
            EdgeDriver result = new EdgeDriver(service, edgeOptions, DefaultCommandTimeout);
            EasyTestTracer.Tracer.LogText("service.ProcessId: {0}", service.ProcessId);
            // Throws when no msedge process is found under the driver service, so a failed launch
            // shows up here rather than later as a zero window handle.
            Process edgeProcess = GetEdgeProcess(service.ProcessId);
            EasyTestTracer.Tracer.LogText("edgeProcess.MainWindowHandle: {0}", edgeProcess.MainWindowHandle);
            browserWindowHandle = edgeProcess.MainWindowHandle;
            return result;
        }

        Process GetEdgeProcess(int serviceProcessId)
        {
            Process result = ProcessInfo.FindProcessInDescendants(serviceProcessId, "msedge");

            if (result == null)
            {
                throw new AdapterOperationException("'msedge' process is not found.");
            }
            return result;
        }

        EdgeOptions GetEdgeOptions(string browserBinaryPath)
        {
            EdgeOptions option = new EdgeOptions();
            // Ignore keeps alerts open so test commands can handle them, instead of letting the
            // driver close them.
            option.UnhandledPromptBehavior = UnhandledPromptBehavior.Ignore;

            if (((IChromiumBrowser)this).UseUserProfile)
            {
                option.AddArguments(@"--user-data-dir=c:\edge-dev-profile");
            }
            //Note: This option creates the security warning  
            option.AddArgument("--no-sandbox");
            // An anonymous object becomes a nested preference, here
            // user_experience_metrics.personalization_data_consent_enabled set to true.
            option.AddUserProfilePreference("user_experience_metrics", new { personalization_data_consent_enabled = true });
            // Asks for a save location on every download; automatic_downloads set to 1 allows
            // several downloads from one page.
            option.AddUserProfilePreference("download.prompt_for_download", true);
            option.AddUserProfilePreference("profile.default_content_setting_values.automatic_downloads", 1);
            if (File.Exists(browserBinaryPath))
            {
                option.BinaryLocation = browserBinaryPath;
            }
            return option;
        }

        protected override void DisposeWebDriver(WebDriver webDriver)
        {
            webDriver.Close();
            webDriver.Quit();
        }

        AutomationElement FindEdgeWindow()
        {
            var window = AutomationElement.FromHandle(BrowserWindowHandle);
            // Searches every descendant of the stored browser window, not only its direct
            // children, and yields null when nothing matches.
            return window?.FindFirst(TreeScope.Descendants, GetCondition(ControlType.Window, "Microsoft Edge"));
        }

        AutomationElement FindDownloadDialog()
        {
            var window = AutomationElement.FromHandle(BrowserWindowHandle);
            return window?.FindFirst(TreeScope.Descendants, GetCondition(ControlType.Document, "Downloads"));
        }

        AutomationElement FindSaveAsDialog()
        {
            var window = AutomationElement.FromHandle(BrowserWindowHandle);
            return window?.FindFirst(TreeScope.Descendants, GetCondition(ControlType.Window, "Save as"));
        }

        /// <summary>
        /// Example: the first call with the Downloads panel open and no Save as window presses Save
        /// as and sets dialogShown. A second call that still finds the panel presses Esc and clears
        /// the flag. While a Save as window is open, the panel branch is skipped and the flag is
        /// kept.
        /// </summary>
        public void DoAction()
        {
            var downloadDialog = FindDownloadDialog();
            if (downloadDialog != null && FindSaveAsDialog() == null)
            {
                if (dialogShown)
                {
                    // The pauses give the focus change and the key press time to take effect
                    // before the next lookup.
                    downloadDialog?.SetFocus();
                    Thread.Sleep(1000);
                    SendKeys.SendWait("{ESC}");
                    Thread.Sleep(2000);
                    dialogShown = false;
                }
                else
                {
                    // If the button is not found, dialogShown stays false and the next call tries
                    // again.
                    var saveAsButton = downloadDialog.FindFirst(TreeScope.Descendants, GetCondition(ControlType.Button, "Save as"));
                    if (saveAsButton != null)
                    {
                        saveAsButton.SetFocus();
                        Thread.Sleep(1000);
                        SendKeys.SendWait("{ENTER}");
                        Thread.Sleep(2000);
                        dialogShown = true;
                    }
                }
            }
            var edgeWindow = FindEdgeWindow();
            // Dismiss "Welcome to Edge" 
            if (edgeWindow != null)
            {
                EasyTestTracer.Tracer.LogText("Edge Window is found");
                var gotItButton = edgeWindow.FindFirst(TreeScope.Descendants, GetCondition(ControlType.Button, "Got it!"));
                if (gotItButton != null)
                {
                    EasyTestTracer.Tracer.LogText("The 'Got it!' button is found");
                    // GetClickablePoint gives screen coordinates as doubles; the casts truncate
                    // them to whole pixels for the click.
                    var centerPoint = gotItButton.GetClickablePoint();
                    Win32Helper.MouseClick(IntPtr.Zero, new Point((int)centerPoint.X, (int)centerPoint.Y));
                    EasyTestTracer.Tracer.LogText("The 'Got it!' is clicked");
                    // Gives Edge time to react to the click before DoAction returns.
                    System.Threading.Thread.Sleep(7000);
                }
            }
        }

        private Condition GetCondition(ControlType controlType, string name)
        {
            // Both properties must match. The name match ignores case, so for example 'Save As'
            // also matches 'Save as'.
            return new AndCondition(
                new PropertyCondition(AutomationElement.ControlTypeProperty, controlType),
                new PropertyCondition(AutomationElement.NameProperty, name, PropertyConditionFlags.IgnoreCase));
        }

        /// <summary>
        /// GetEdgeOptions reads this value, so it must be set before CreateWebDriverCore runs.
        /// </summary>
        bool IChromiumBrowser.UseUserProfile { get; set; }
    }
}

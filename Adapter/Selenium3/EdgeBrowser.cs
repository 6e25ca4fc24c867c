/*
 * Starts Chromium-based Edge through EdgeDriver and caches the msedge main window handle, the same
 * way as the Chrome class. It also drives the download flow through UI Automation. DoAction looks
 * for a Downloads page and a Save as window under the browser window and answers them with
 * keystrokes. The dialogShown flag carries state between calls, so successive DoAction calls
 * alternate between pressing the Save as button and closing the Downloads page with Escape.
 */
using Microsoft.Edge.SeleniumTools;
using OpenQA.Selenium;
using OpenQA.Selenium.Internal;
using System;
using System.Diagnostics;
using System.Windows.Automation;
using DevExpress.ExpressApp.EasyTest.WebAdapter;
using DevExpress.ExpressApp.EasyTest.WebAdapter.Utils;
using System.Windows.Forms;
using System.Threading;

namespace DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter {
    public class EdgeBrowser : WebBrowserBase, IBrowserAction, IChromiumBrowser {
        private IntPtr browserWindowHandle;
        /// <summary>
        /// Becomes true after Save as is pressed and stays true until the next call sends Escape.
        /// </summary>
        private bool dialogShown;
        protected override IntPtr BrowserWindowHandle {
            get { return browserWindowHandle; }
        }
        protected override OpenQA.Selenium.Remote.RemoteWebDriver CreateWebDriverCore(String webDriverPath, String browserBinaryPath) {
            EdgeOptions options = GetEdgeOptions(browserBinaryPath);
            EdgeDriverService service = String.IsNullOrWhiteSpace(webDriverPath)
               ? EdgeDriverService.CreateDefaultServiceFromOptions(options)
               : EdgeDriverService.CreateDefaultServiceFromOptions(webDriverPath, options);
            // The three-minute value is the command timeout for requests sent to the driver.
            EdgeDriver edgeDriver = new EdgeDriver(service, options, TimeSpan.FromMinutes(3));
            DevExpress.EasyTest.Framework.EasyTestTracer.Tracer.LogText("service.ProcessId: {0}", service.ProcessId);
            // msedge is searched among the descendants of the driver service process. If it is
            // missing, AdapterOperationException is raised.
            Process edgeProcess = GetEdgeProcess(service.ProcessId);
            DevExpress.EasyTest.Framework.EasyTestTracer.Tracer.LogText("edgeProcess.MainWindowHandle: {0}", edgeProcess.MainWindowHandle);
            browserWindowHandle = edgeProcess.MainWindowHandle;
            return edgeDriver;
        }
        private Process GetEdgeProcess(int serviceProcessId) {
            Process result = ProcessInfo.FindProcessInDescendants(serviceProcessId, "msedge");
            if(result == null) {
                throw new DevExpress.EasyTest.Framework.AdapterOperationException("'msedge' process is not found.");
            }
            return result;
        }
        private EdgeOptions GetEdgeOptions(String browserBinaryPath) {
            EdgeOptions edge = new EdgeOptions();
            edge.UnhandledPromptBehavior = UnhandledPromptBehavior.Ignore;
            // UseChromium selects the Chromium-based Edge. UseUserProfile is read here, so it must
            // be set before CreateWebDriver. As with Chrome, the binary path is applied only when
            // that file exists.
            edge.UseChromium = true;
            if(((IChromiumBrowser)this).UseUserProfile) {
                edge.AddArguments(@"--user-data-dir=c:\edge-dev-profile");
            }
            edge.AddArgument("--no-sandbox");
            edge.AddUserProfilePreference("download.prompt_for_download", true);
            edge.AddUserProfilePreference("profile.default_content_setting_values.automatic_downloads", 1);
            if(System.IO.File.Exists(browserBinaryPath))
                edge.BinaryLocation = browserBinaryPath;
            return edge;
        }
        protected override void DisposeWebDriver(OpenQA.Selenium.Remote.RemoteWebDriver webDriver) {
            webDriver.Close();
            webDriver.Quit();
        }
        private AutomationElement FindDownloadDialog() {
            var root = AutomationElement.FromHandle(BrowserWindowHandle);
            if(root != null) {
                var condition = GetCondition(ControlType.Document, "Downloads");
                return root.FindFirst(TreeScope.Descendants, condition);
            }
            return null;
        }
        private AutomationElement FindSaveAsDialog() {
            var root = AutomationElement.FromHandle(BrowserWindowHandle);
            if(root != null) {
                var condition = GetCondition(ControlType.Window, "Save as");
                return root.FindFirst(TreeScope.Descendants, condition);
            }
            return null;
        }
        /// <summary>
        /// Does nothing when there is no Downloads page or a Save as window is already open.
        /// Otherwise the first call focuses the Save as button and presses Enter, and the next call
        /// focuses the Downloads page, presses Escape and clears the flag. If the button is not
        /// found, the flag stays false and the next call tries again.
        /// </summary>
        public void DoAction() {
            var dialog = FindDownloadDialog();
            var saveAsDialog = FindSaveAsDialog();
            if(dialog == null || saveAsDialog != null)
                return;
            if(dialogShown) {
                dialog?.SetFocus();
                // The pauses give the focused element time to take the keystroke and the UI time
                // to react before the flag changes.
                Thread.Sleep(1000);
                SendKeys.SendWait("{ESC}");
                Thread.Sleep(2000);
                dialogShown = false;
            }
            else {
                var control = dialog.FindFirst(TreeScope.Descendants, GetCondition(ControlType.Button, "Save as"));
                if(control != null) {
                    control.SetFocus();
                    Thread.Sleep(1000);
                    SendKeys.SendWait("{ENTER}");
                    Thread.Sleep(2000);
                    dialogShown = true;
                }
            }
        }
        /// <summary>
        /// Matches both control type and name. The name is compared case-insensitively, so "SAVE
        /// AS" also matches "Save as".
        /// </summary>
        Condition GetCondition(ControlType controlType, String name) {
            return new AndCondition(
                new PropertyCondition(AutomationElement.ControlTypeProperty, controlType),
                new PropertyCondition(AutomationElement.NameProperty, name,
                    PropertyConditionFlags.IgnoreCase)
            );
        }
        bool IChromiumBrowser.UseUserProfile { get; set; }
    }
}

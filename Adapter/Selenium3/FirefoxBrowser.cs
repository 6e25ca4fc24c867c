/*
 * Starts Firefox through FirefoxDriver after killing any running firefox processes. It finds the
 * browser window and any modal dialog by process name and UI Automation, not through the driver
 * service. BrowserWindowHandle is looked up on first use and then cached. DialogWindowHandle
 * searches for a Firefox dialog only when the base class finds none. Disposal first tries to close
 * the main window, and kills the firefox and plugin-container processes if that does not finish.
 */
using DevExpress.ExpressApp.EasyTest.WebAdapter.Utils;
using OpenQA.Selenium.Firefox;
using System;
using System.Diagnostics;
using System.Windows.Automation;
using System.IO;

namespace DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter {
    public class FirefoxBrowser : WebBrowserBase {
        private IntPtr browserWindowHandle;
        private Process[] GetProcesses() {
            return Process.GetProcessesByName("firefox");
        }
        protected override OpenQA.Selenium.Remote.RemoteWebDriver CreateWebDriverCore(String webDriverPath, String browserBinaryPath) {
            // The passed driver path is replaced by this assembly's folder, so the driver service
            // and the optional FirefoxProfile folder are both looked up beside the assembly.
            webDriverPath = Path.GetDirectoryName(GetType().Assembly.Location);
            WebServerHelper.KillProcess("firefox");
            FirefoxDriverService service = string.IsNullOrWhiteSpace(webDriverPath)
                ? FirefoxDriverService.CreateDefaultService()
                : FirefoxDriverService.CreateDefaultService(webDriverPath);
            FirefoxOptions options = new FirefoxOptions();
            options.BrowserExecutableLocation = browserBinaryPath;
            options.SetPreference("browser.tabs.remote.force-enable", true);
            // Files of the listed content types are saved straight to disk, without the
            // open-or-save prompt.
            options.SetPreference("browser.helperApps.neverAsk.saveToDisk", "application/csv, text/csv, text/plain,application/octet-stream doc xls pdf txt");
            options.SetPreference("browser.download.useDownloadDir", false);
            var profilePath = Path.Combine(webDriverPath, "FirefoxProfile");
            if(Directory.Exists(profilePath)) {
                options.Profile = new FirefoxProfile(profilePath);
            }

            return new FirefoxDriver(service, options);
        }
        protected override void DisposeWebDriver(OpenQA.Selenium.Remote.RemoteWebDriver webDriver) {
            Process browserProcess = null;
            try {
                browserProcess = Process.GetProcessById(BrowserWindowProcessId);
            }
            catch(ArgumentException) {
            }
            catch(ElementNotAvailableException) {
            }
            // The processes are killed when the process cannot be found, when CloseMainWindow
            // returns false, or when the process is still running after a five-second wait.
            // Because && binds tighter than ||, the wait and HasExited are tested together.
            if(browserProcess == null || !browserProcess.CloseMainWindow() || 
                !browserProcess.WaitForExit(5000) && !browserProcess.HasExited) {
                WebServerHelper.KillProcess("firefox");
                WebServerHelper.KillProcess("plugin-container");
            }
            webDriver.Dispose();
        }
        protected override IntPtr BrowserWindowHandle {
            get {
                // If several firefox processes have a main window, the last one enumerated is
                // kept. If none has one, the field stays zero and the search runs again on the
                // next read.
                if(browserWindowHandle == IntPtr.Zero) {
                    foreach(var process in GetProcesses()) {
                        if(process.MainWindowHandle != IntPtr.Zero) {
                            browserWindowHandle = process.MainWindowHandle;
                        }
                    }
                }
                return browserWindowHandle;
            }
        }
        protected override IntPtr DialogWindowHandle {
            get {
                IntPtr result = base.DialogWindowHandle;
                if(result == IntPtr.Zero) {
                    AutomationElement root = AutomationElement.FromHandle(BrowserWindowHandle);
                    Condition alertCondition = new AndCondition(
                        new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Window),
                        new PropertyCondition(AutomationElement.ClassNameProperty, "MozillaDialogClass")
                    );
                    // Only direct children of the browser window are searched for a window of the
                    // Mozilla dialog class.
                    AutomationElement alert = root.FindFirst(TreeScope.Children, alertCondition);
                    if(alert != null) {
                        result = new IntPtr(alert.Current.NativeWindowHandle);
                    }
                }

                return result;
            }
        }
    }
}

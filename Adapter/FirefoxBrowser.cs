/*
 * Runs Firefox through FirefoxDriver for EasyTest and supplies the window handles the base class
 * works with. All running firefox processes are killed before a new driver starts. On disposal the
 * browser is first asked to close and is killed only if that fails. The browser window handle is
 * found lazily from process main windows and then cached, and the dialog handle falls back to a UI
 * Automation search under that window.
 */
using DevExpress.ExpressApp.EasyTest.WebAdapter.Utils;
using OpenQA.Selenium;
using OpenQA.Selenium.Firefox;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Automation;

namespace DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter {
    public class FirefoxBrowser : WebBrowserBase {
        IntPtr browserWindowHandle;
        Process[] GetProcesses() { return Process.GetProcessesByName("firefox"); }
        protected override WebDriver CreateWebDriverCore(string webDriverPath, string browserBinaryPath) {
            // The webDriverPath argument is replaced by this assembly's directory, so the driver
            // service and the optional FirefoxProfile folder are looked up beside the assembly.
            webDriverPath = Path.GetDirectoryName(GetType().Assembly.Location);
            WebServerHelper.KillProcess("firefox");
            FirefoxDriverService service = string.IsNullOrWhiteSpace(webDriverPath) ? FirefoxDriverService.CreateDefaultService()
                : FirefoxDriverService.CreateDefaultService(webDriverPath);
            FirefoxOptions options = new FirefoxOptions();
            options.BrowserExecutableLocation = browserBinaryPath;
            options.SetPreference("browser.tabs.remote.force-enable", true);
            // Files of these types are saved without a prompt; useDownloadDir set to false stops
            // Firefox from using its default download folder.
            options.SetPreference("browser.helperApps.neverAsk.saveToDisk", "application/csv, text/csv, text/plain," + "application/octet-stream doc xls pdf txt");
            options.SetPreference("browser.download.useDownloadDir", false);
            var profilePath = Path.Combine(webDriverPath, "FirefoxProfile"); 
            if(Directory.Exists(profilePath)) {
                options.Profile = new FirefoxProfile(profilePath);
            }
            return new FirefoxDriver(service, options, DefaultCommandTimeout);
		}
		protected override void DisposeWebDriver(WebDriver webDriver) {
			Process firefox = null;
			try {
				// A failed lookup is swallowed; the null process then leads to the kill path
				// below.
				firefox = Process.GetProcessById(BrowserWindowProcessId);
			}
			catch(ArgumentException) {
			}
			catch(ElementNotAvailableException) {
			}
            // && binds tighter than ||, so the kill runs when no process was found, when
            // CloseMainWindow fails, or when the process has not exited within 5000 ms.
            if(firefox == null || !firefox.CloseMainWindow() || !firefox.WaitForExit(5000) && !firefox.HasExited) {
                WebServerHelper.KillProcess("firefox");
				WebServerHelper.KillProcess("plugin-container");
			}
			webDriver.Dispose();
		}
		protected override IntPtr BrowserWindowHandle {
			get {
				if(browserWindowHandle == IntPtr.Zero) {
					// There is no break, so the last firefox process with a main window wins; once
					// nonzero, the handle is cached and not refreshed.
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
                IntPtr dialogWindowHandle = base.DialogWindowHandle;
                if(dialogWindowHandle == IntPtr.Zero) {
                    AutomationElement browserWindow = AutomationElement.FromHandle(BrowserWindowHandle);
                    Condition dialogCondition = new AndCondition(
                        new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Window),
                        new PropertyCondition(AutomationElement.ClassNameProperty, "MozillaDialogClass")
                    );
                    // Only direct children of the browser window are searched for a
                    // MozillaDialogClass window.
                    var dialogElement = browserWindow.FindFirst(TreeScope.Children, dialogCondition);
                    if (dialogElement != null) {
                        dialogWindowHandle = new IntPtr(dialogElement.Current.NativeWindowHandle);
                    }
                }
                return dialogWindowHandle;
            }
        }
    }
}

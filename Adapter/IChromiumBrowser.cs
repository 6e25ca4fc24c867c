/*
 * Declares two internal interfaces: one is a profile-usage switch, the other exposes a web driver.
 */
using OpenQA.Selenium;

namespace DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter {
	internal interface IChromiumBrowser {
		bool UseUserProfile { get; set; }
	}
	internal interface IWebDriverProvider {
		IWebDriver WebDriver { get; }
	}
}

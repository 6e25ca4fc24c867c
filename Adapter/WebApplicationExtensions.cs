/*
 * Connects EasyTest's application-context model to the Selenium web adapter. WebApplicationOptions
 * holds the settings for a web test application and creates a WebApplicationContext. That context
 * builds a SeleniumWebAdapter and a TestApplication whose string attributes carry the site path,
 * the IIS Express flag, the URL and the configuration. The context also exposes validation through
 * EasyTestWebValidation, which reads error and warning fields from the page through the command
 * adapter. Extension methods test for or cast to the web context and build a grid wrapper by name.
 */
using System.Collections.Generic;
using System.Linq;
using OpenQA.Selenium;

namespace DevExpress.EasyTest.Framework {
    public class EasyTestWebValidation : IEasyTestValidation {
        private readonly ICommandAdapter adapter;
        public EasyTestWebValidation(ICommandAdapter adapter) { this.adapter = adapter; }

        /// <summary>
        /// Reads one field's text through the validation-result command and returns one entry per
        /// line; safeGetter selects SafeGetFieldValue instead of GetFieldValue.
        /// </summary>
        private static string[] GetFieldValue(ICommandAdapter adapter, string fieldName, bool safeGetter = false) {
            string multilineErrorInfo = safeGetter ? ExpressApp.EasyTest.WebAdapter.Commands.WebCheckValidationResultCommand.SafeGetFieldValue(adapter, fieldName) :
                    ExpressApp.EasyTest.WebAdapter.Commands.WebCheckValidationResultCommand.GetFieldValue(adapter, fieldName);
            // Splits on CRLF, CR or LF, removes every hyphen and trims each line, and keeps empty
            // entries. Example: "- Name is required\r\n- Age" gives "Name is required" and "Age",
            // but "e-mail" would become "email".
            return multilineErrorInfo.Split(new string[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.None).
                Select(i => i.Replace("-", string.Empty).Trim()).ToArray();
        }
        public string GetValidationHeader() {
            return ExpressApp.EasyTest.WebAdapter.Commands.WebCheckValidationResultCommand.GetFieldValue(adapter, "ErrorInfo");
        }
        public string[] GetValidationMessages() {
            var errors = GetFieldValue(adapter, "ValidationError");
            var warnings = GetFieldValue(adapter, "ValidationWarning");
            // Only the grid error field is read with the safe getter.
            var gridErrors = GetFieldValue(adapter, "GridErrorInfo", true);
            // Errors come first, then warnings, then grid errors; blank lines left over from
            // splitting are dropped here.
            return errors.Concat(warnings).Concat(gridErrors).Where(s => !string.IsNullOrEmpty(s)).ToArray();
        }
    }
    public class WebApplicationContext : ApplicationContext<WebApplicationOptions>, IWebApplicationContext, IValidationSupportedContext {
        /// <summary>
        /// Casts the base class's ApplicationAdapter, which CreateApplicationAdapter below supplies
        /// as a SeleniumWebAdapter.
        /// </summary>
        ExpressApp.EasyTest.SeleniumWebAdapter.SeleniumWebAdapter WebAdapter => (ExpressApp.EasyTest.SeleniumWebAdapter.SeleniumWebAdapter)ApplicationAdapter;
        public IWebDriver WebDriver => WebAdapter.Driver;

        public WebApplicationContext(WebApplicationOptions options) : base(options) { }
        protected override IApplicationAdapter CreateApplicationAdapter() {
            return new ExpressApp.EasyTest.SeleniumWebAdapter.SeleniumWebAdapter();
        }
        protected override TestApplication CreateTestApplication(WebApplicationOptions options) {
            var application = new TestApplication() { Name = options.Name, IgnoreCase = options.IgnoreCase, Browser = options.Browser, WebDriverPath = options.WebDriverPath, BrowserBinaryPath = options.BrowserBinaryPath };
            // The web-specific settings travel as string attributes; the IIS Express flag becomes
            // "True" or "False" through bool.ToString.
            application.SetAttributes(new Dictionary<string, string>() { { "PhysicalPath", options.PhysicalPath}, { "UseIISExpress", options.UseIISExpress.ToString() },
                { "Url", options.Url}, { "Configuration", options.Configuration } });
            return application;
        }

        /// <summary>
        /// Each access builds a new validation wrapper over the current command adapter.
        /// </summary>
        IEasyTestValidation IValidationSupportedContext.Validation => new EasyTestWebValidation(CommandAdapter);
    }

    public class WebApplicationOptions : IEasyTestApplicationOptions {
        /// <summary>
        /// The defaults target a local site on port 65201 with the EasyTest configuration, IIS
        /// Express, case-insensitive matching and the Edge browser; a null driver path is stored as
        /// given.
        /// </summary>
        public WebApplicationOptions(string name, string physicalPath, bool useIISExpress = true, string url = "http://localhost:65201",
            string configuration = "EasyTest", bool ignoreCase = true, string browser = "Edge", string webDriverPath = null) {
            Name = name;
            PhysicalPath = physicalPath;
            Url = url;
            Configuration = configuration;
            IgnoreCase = ignoreCase;
            Browser = browser;
            UseIISExpress = useIISExpress;
            WebDriverPath = webDriverPath;
        }

        public string PhysicalPath { get; }
        public string WebDriverPath { get; }
        public bool UseIISExpress { get; }
        public string Url { get; }
        public string Name { get; }
        public string Configuration { get; }
        public bool IgnoreCase { get; }
        public string Browser { get; set; }
        /// <summary>
        /// No constructor parameter sets this, so it stays null unless it is assigned before
        /// CreateTestApplication copies it.
        /// </summary>
        public string BrowserBinaryPath { get; set; }
        public IApplicationContext CreateApplicationContext() {
            return new WebApplicationContext(this);
        }
    }
    public static class IApplicationContextPlatformExtensions {
        public static bool IsWeb(this IApplicationContext context) {
            return context is IWebApplicationContext;
        }
        public static IWebApplicationContext AsWeb(this IApplicationContext context) {
            if(context is IWebApplicationContext webContext) return webContext;
            // A context that is not a web context makes this throw a plain Exception instead of
            // returning null.
            throw new System.Exception("The current platform is not Web Forms");
        }
    }
    public static class WebApplicationContextExtensions {
        public static IEasyTestWebGrid GetGrid(this IWebApplicationContext context, string gridName = null) {
            // Null and empty names both become the empty string, so the grid wrapper never
            // receives null.
            if(string.IsNullOrEmpty(gridName)) gridName = string.Empty;
            return new EasyTestWebGrid(context.CommandAdapter, gridName);
        }
    }
}

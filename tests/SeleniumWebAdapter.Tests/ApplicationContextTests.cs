/*
 * Checks how WebApplicationOptions become a web application context and what that context exposes
 * before any browser starts, the AsWeb guard on contexts, and how EasyTestWebValidation turns
 * field texts into a header and a flat list of messages. Field texts come from TestCommandAdapter,
 * which throws for any field it was not given.
 */
using DevExpress.EasyTest.Framework;
using Xunit;
using Adapter = DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter.SeleniumWebAdapter;

namespace SeleniumWebAdapter.Tests {
    public class ApplicationContextTests {
        [Fact]
        public void OptionsCreateAWebContextThatCarriesThem() {
            // Both boolean arguments are false, so the checks of IgnoreCase and of UseIISExpress
            // below pass whichever of the two positions each one comes from.
            var options = new WebApplicationOptions("MainDemo", @"C:\MainDemo.Web", false, "http://localhost:4030", "Release", false, "Chrome", "/drivers");
            IApplicationContext context = options.CreateApplicationContext();
            Assert.True(context.IsWeb());
            var webContext = (WebApplicationContext)context;
            Assert.IsType<Adapter>(webContext.ApplicationAdapter);
            TestApplication application = webContext.TestApplication;
            Assert.Equal(new object[] { "MainDemo", "Chrome", "/drivers", false }, new object[] { application.Name, application.Browser, application.WebDriverPath, application.IgnoreCase });
            // Parameters are stored as strings, so the false flag reads back as "False", the text
            // bool.ToString gives.
            Assert.Equal(new[] { "http://localhost:4030", @"C:\MainDemo.Web", "False", "Release" },
                new[] { application.FindParamValue("Url"), application.FindParamValue("PhysicalPath"), application.FindParamValue("UseIISExpress"), application.FindParamValue("Configuration") });
            // Nothing has called RunApplication yet, and the web driver is expected to still be
            // null.
            Assert.Null(webContext.WebDriver);
        }

        [Fact]
        public void AsWebAcceptsOnlyAWebContext() {
            IApplicationContext webContext = new WebApplicationOptions("App", null).CreateApplicationContext();
            Assert.Same(webContext, webContext.AsWeb());
            // Assert.Throws matches the exact type, so a subclass of Exception thrown by AsWeb
            // would fail this test.
            var error = Assert.Throws<System.Exception>(() => new TestNonWebContext().AsWeb());
            Assert.Equal("The current platform is not Web Forms", error.Message);
        }

        [Fact]
        public void ValidationReadsTheHeaderAndTheMessagesInOrder() {
            var adapter = new TestCommandAdapter();
            adapter.Fields["ErrorInfo"] = "Data Validation Error";
            // Worked case: two lines joined by \r\n, then an empty line and a trailing \n; the
            // expected result keeps only the two texts, without their leading dashes and spaces.
            adapter.Fields["ValidationError"] = "- Name must not be empty\r\n\r\n - Age is out of range\n";
            adapter.Fields["ValidationWarning"] = "- E-mail looks unusual";
            adapter.Fields["GridErrorInfo"] = "Row 2: Price is negative";
            var validation = new EasyTestWebValidation(adapter);
            Assert.Equal("Data Validation Error", validation.GetValidationHeader());
            // Expected order is errors, then warnings, then the grid text, which comes back
            // unchanged.
            Assert.Equal(new[] { "Name must not be empty", "Age is out of range", "Email looks unusual", "Row 2: Price is negative" }, validation.GetValidationMessages());
        }

        [Fact]
        public void ValidationReadsAnAbsentGridErrorInfoAsNone() {
            var adapter = new TestCommandAdapter();
            // ErrorInfo and GridErrorInfo are not set, so TestCommandAdapter throws
            // AdapterOperationException if either is read; the test passes only if
            // GetValidationMessages absorbs that for GridErrorInfo and the empty warning adds no
            // message.
            adapter.Fields["ValidationError"] = "- Name must not be empty";
            adapter.Fields["ValidationWarning"] = "";
            Assert.Equal(new[] { "Name must not be empty" }, new EasyTestWebValidation(adapter).GetValidationMessages());
        }
    }
}

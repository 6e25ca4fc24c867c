/*
 * Provides recording doubles for the EasyTest host objects that the adapter's commands and
 * validation talk to. TestCommandAdapter writes each control request, act and wait into one Calls
 * list, in order, so tests can compare whole call sequences; its controls read their text from the
 * shared Fields map. The other doubles count web server restarts, collect command registrations,
 * and play a context that is not a web one.
 */
using System;
using System.Collections.Generic;
using DevExpress.EasyTest.Framework;
using DevExpress.ExpressApp.EasyTest.WebAdapter;

namespace SeleniumWebAdapter.Tests {
    // A command adapter as the EasyTest host hands one to a command: its controls are fields with texts and a dialog that records its actions.
    class TestCommandAdapter : ICommandAdapter, IWebCommandAdapter {
        /// <summary>
        /// Field name to displayed text; a Field control can only be created for a name present
        /// here.
        /// </summary>
        public readonly Dictionary<string, string> Fields = new Dictionary<string, string>();
        public readonly List<string> Calls = new List<string>();

        public ITestControl CreateTestControl(string controlType, string name) {
            Calls.Add(string.Format("CreateTestControl({0}, {1})", controlType, name));
            // Only Field controls are checked, so a Dialog or any other type always succeeds; the
            // request is logged before the check, so a failing field lookup still shows in Calls.
            if(controlType == "Field" && !Fields.ContainsKey(name)) {
                throw new AdapterOperationException("No field " + name);
            }
            return new TestControl(this, name);
        }
        public void WaitForBrowserResponse() {
            Calls.Add("WaitForBrowserResponse");
        }

        class TestControl : ITestControl, IControlText, IControlExtendableAct {
            readonly TestCommandAdapter adapter;
            readonly string name;
            public TestControl(TestCommandAdapter adapter, string name) {
                this.adapter = adapter;
                this.name = name;
            }
            public T GetInterface<T>() {
                // Every requested interface gets this object itself; asking for one that
                // TestControl does not implement throws InvalidCastException.
                return (T)(object)this;
            }
            /// <summary>
            /// Looked up when Text is read, not when the control is made, so a field changed after
            /// creation shows its new text.
            /// </summary>
            public string Text => adapter.Fields[name];
            public void ActEx(string actionName, string[] parameterValues) {
                // Values are joined with ", " inside brackets, e.g. Save with one value report.pdf
                // gives "ActEx(Save, [report.pdf])".
                adapter.Calls.Add(string.Format("ActEx({0}, [{1}])", actionName, string.Join(", ", parameterValues)));
            }
        }
    }

    class TestRestartingCommandAdapter : WebCommandAdapter {
        public int RestartCount;
        /// <summary>
        /// The base needs a WebAdapter; this one never runs, so its WebBrowser stays null and the
        /// inherited WaitForBrowserResponse does nothing.
        /// </summary>
        public TestRestartingCommandAdapter() : base(new WebAdapter()) { }
        public override void RestartWebServer() {
            RestartCount++;
        }
    }

    class TestRegistrar : IRegisterCommand {
        public readonly Dictionary<string, Type> Commands = new Dictionary<string, Type>();
        public void RegisterCommand(string name, Type commandType) {
            // Dictionary.Add throws ArgumentException on a repeated name, so a command registered
            // twice fails the test.
            Commands.Add(name, commandType);
        }
    }

    class TestNonWebContext : IApplicationContext {
        /// <summary>
        /// Implements only IApplicationContext, with a null command adapter; it serves as the
        /// non-web case for AsWeb.
        /// </summary>
        public ICommandAdapter CommandAdapter => null;
    }
}

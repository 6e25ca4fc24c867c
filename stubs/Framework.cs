// Stand-in for DevExpress EasyTest (DevExpress.EasyTest.Framework), the host test runner that loads this adapter.
// EasyTest is DevExpress's and no registry serves it: only the members the adapter calls, written from their callers.
using System;
using System.Collections.Generic;

namespace DevExpress.EasyTest.Framework {
	/// <summary>
	/// Both constructor arguments are ignored here, so this stub grid is tied to no adapter and no
	/// grid name, unlike the host's grid, which works on the named grid through the given adapter.
	/// </summary>
	public class EasyTestTracer {
		public static EasyTestTracer Tracer { get; } = new EasyTestTracer();
		public void LogText(string format, params object[] args) {
			Console.WriteLine(args.Length == 0 ? format : string.Format(format, args));
		}
		public void LogError(Exception exception) {
			Console.WriteLine("{0}: {1}", exception.GetType().Name, exception.Message);
		}
	}
	public class AdapterOperationException : Exception {
		public AdapterOperationException(string message) : base(message) { }
	}
	public class LogMethodCall : IDisposable {
		readonly string name;
		public LogMethodCall(string name) {
			this.name = name;
			EasyTestTracer.Tracer.LogText("Begin " + name);
		}
		public void Dispose() {
			EasyTestTracer.Tracer.LogText("End " + name);
		}
	}
	public class Parameter {
		public Parameter(string value) {
			Value = value;
		}
		public string Value { get; }
	}
	public class ParameterList {
		public Parameter MainParameter { get; set; }
		public Parameter ExtraParameter { get; set; }
	}
	public abstract class Command {
		public ParameterList Parameters { get; } = new ParameterList();
		protected abstract void InternalExecute(ICommandAdapter adapter);
		public void Execute(ICommandAdapter adapter) {
			using(new LogMethodCall(GetType().Name + ".Execute")) {
				InternalExecute(adapter);
			}
		}
	}
	public interface ICommandAdapter {
		ITestControl CreateTestControl(string controlType, string name);
	}
	public interface ITestControl {
		T GetInterface<T>();
	}
	public interface IControlExtendableAct {
		void ActEx(string actionName, string[] parameterValues);
	}
	public interface IControlText {
		string Text { get; }
	}
	public interface IRegisterCommand {
		void RegisterCommand(string name, Type commandType);
	}
	public class TestApplication {
		readonly Dictionary<string, string> parameters = new Dictionary<string, string>();
		public string Name { get; set; }
		public bool IgnoreCase { get; set; }
		public string Browser { get; set; }
		public string WebDriverPath { get; set; }
		public string BrowserBinaryPath { get; set; }
		public void SetAttributes(IDictionary<string, string> attributes) {
			foreach(KeyValuePair<string, string> attribute in attributes) {
				parameters[attribute.Key] = attribute.Value;
			}
		}
		public string FindParamValue(string name) {
			string value;
			return parameters.TryGetValue(name, out value) ? value : null;
		}
		public string GetParamValue(string name) {
			string value = FindParamValue(name);
			if(value == null) {
				throw new AdapterOperationException(string.Format("The '{0}' parameter of the '{1}' application is not set.", name, Name));
			}
			return value;
		}
	}
	public interface IApplicationAdapter {
		void RunApplication(TestApplication testApplication);
		ICommandAdapter CreateCommandAdapter();
	}
	public interface IApplicationContext {
		ICommandAdapter CommandAdapter { get; }
	}
	public interface IWebApplicationContext : IApplicationContext {
	}
	public interface IValidationSupportedContext {
		IEasyTestValidation Validation { get; }
	}
	public interface IEasyTestValidation {
		string GetValidationHeader();
		string[] GetValidationMessages();
	}
	public interface IEasyTestApplicationOptions {
		IApplicationContext CreateApplicationContext();
	}
	public interface IEasyTestWebGrid {
	}
	public class EasyTestWebGrid : IEasyTestWebGrid {
		public EasyTestWebGrid(ICommandAdapter commandAdapter, string gridName) {
		}
	}
	public abstract class ApplicationContext<TOptions> : IApplicationContext {
		readonly TOptions options;
		IApplicationAdapter applicationAdapter;
		ICommandAdapter commandAdapter;
		TestApplication testApplication;
		protected ApplicationContext(TOptions options) {
			this.options = options;
		}
		protected abstract IApplicationAdapter CreateApplicationAdapter();
		protected abstract TestApplication CreateTestApplication(TOptions options);
		public IApplicationAdapter ApplicationAdapter => applicationAdapter ?? (applicationAdapter = CreateApplicationAdapter());
		public TestApplication TestApplication => testApplication ?? (testApplication = CreateTestApplication(options));
		public ICommandAdapter CommandAdapter => commandAdapter ?? (commandAdapter = ApplicationAdapter.CreateCommandAdapter());
		public void RunApplication() {
			ApplicationAdapter.RunApplication(TestApplication);
		}
	}
}

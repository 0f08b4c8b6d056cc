using System;
using System.IO;
using Android.App;
using Communicator;
using Device;
using DrameTia;

namespace BelnoLix.Tests
{
	public sealed class AppFixture : IDisposable
	{
		public CommunicatorServer Server { get; }
		public int Port { get; }
		public string DataDir { get; }
		public Phone Phone { get; } = new Phone();

		public AppFixture()
		{
			// A fresh folder per fixture keeps one test's files out of the next.
			DataDir = Path.Combine(Path.GetTempPath(), "belnolix-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataDir);
			Server = new CommunicatorServer(Path.Combine(AppContext.BaseDirectory, "warehouse.txt"));
			// Port 0 lets the server take any free port; Configure types the port it got into the
			// company id field.
			Port = Server.Start(0);
			Host.Reset();
			// With Host reset and Config not initialized, the boot below sets both up again on the
			// new data folder.
			Config.Initialized = false;
			Host.Boot(typeof(BelnoLix.Resource).Assembly, DataDir);
			typeof(Config).GetField("codebase", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
				.SetValue(null, System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments));
			// Each test starts signed out.
			ElmetroActivityEx.loguedOut = true;
			// The screens' saved states are static in the app and outlive a fixture: each test starts without them.
			ActivityState.States.Clear();
		}

		public string Do(string action) => Phone.Do(action);

		public string Launch() => Phone.Run(() => Host.Launch());

		public string Configure()
		{
			Do("start ConfigurationActivity");
			Do("type configurationLayout_etServerId 127.0.0.1");
			Do("type configurationLayout_etCompanyId " + Port);
			return Do("tap configurationLayout_btnSave");
		}

		public string SignIn(string user, string password)
		{
			Launch();
			Configure();
			Do("tap usernameLayout");
			Do("type usernameET " + user);
			Do("tap passwordLayout");
			Do("type passwordET " + password);
			return Do("tap loginBtn");
		}

		public string OpenMainMenu(string user = "admin", string password = "admin123")
		{
			// A paired Socket scanner is in place before sign-in, and the dialog after sign-in is
			// then accepted.
			File.WriteAllLines(Path.Combine(DataDir, Android.Bluetooth.BluetoothAdapter.PairedDevicesFileName), new[] { "Socket CHS 7Ci|00:06:66:71:33:44" });
			SignIn(user, password);
			Do("dialog positive");
			return Do("start LoadingForMain");
		}

		public void Dispose()
		{
			// The app is reset before its server stops, and a folder that cannot be deleted does
			// not fail the test.
			Host.Reset();
			Server.Stop();
			try { Directory.Delete(DataDir, true); } catch (IOException) { }
		}
	}
}

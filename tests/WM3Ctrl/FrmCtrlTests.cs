/*
 * RunForm finds the newest built WM3Ctrl.exe and copies its folder to a fresh temporary directory.
 * It writes a harness whose Main creates frmCtrl and runs the test's body, then compiles and runs
 * that harness. Each test then inspects the files written to that directory or the harness output.
 * The harness reaches private fields and methods by reflection through Get, Set and Call. A 100 ms
 * timer closes any other open form, so the "MessageBox:" lines in the output record which dialogs
 * appeared.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Allanor.WaveManager.Tests.WM3Ctrl;

/// <summary>
/// WM3Ctrl is a net48 Windows Forms program run with mono, so each test compiles a few lines
/// with mono's mcs against the built WM3Ctrl.exe, runs them under xvfb-run and reads the files
/// the form wrote. Message boxes the form shows are printed ("MessageBox: caption") and closed.
/// </summary>
public class FrmCtrlTests
{
	private static (string Dir, string Output) RunForm(string body)
	{
		// Walks up from the test binaries until it reaches the folder that holds WaveManager.sln.
		// If no such folder exists, GetDirectoryName eventually returns null and Path.Combine
		// throws.
		string root = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(root, "WaveManager.sln")))
			root = Path.GetDirectoryName(root);
		// Among all net48 output folders under bin, picks the one whose WM3Ctrl.exe was written
		// last, so the most recent build configuration is the one tested.
		string bin = Directory.GetDirectories(Path.Combine(root, "001_WM3Ctrl", "src", "bin"), "net48", SearchOption.AllDirectories)
			.OrderByDescending(d => File.GetLastWriteTimeUtc(Path.Combine(d, "WM3Ctrl.exe"))).First();
		// Each run gets its own temporary directory, so files written by one test are never seen
		// by another.
		string dir = Directory.CreateTempSubdirectory("wm3ctrl").FullName;
		foreach (string file in Directory.GetFiles(bin))
			File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
		// The harness runs as h.exe, and .NET Framework loads the configuration file named after
		// the executable, so this copy gives the harness the same application configuration as
		// WM3Ctrl.exe.
		File.Copy(Path.Combine(dir, "WM3Ctrl.exe.config"), Path.Combine(dir, "h.exe.config"));
		// The body is spliced into Main after the form and timer exist, and Environment.Exit(0)
		// ends the process when the body returns. No Application.Run is called, so the timer only
		// ticks while something pumps messages, such as a modal MessageBox the form shows; that is
		// when it closes the box.
		File.WriteAllText(Path.Combine(dir, "h.cs"), """
			using System; using System.Reflection; using System.Windows.Forms;
			class H {
				const BindingFlags BF = BindingFlags.NonPublic | BindingFlags.Instance;
				static WM3Ctrl.frmCtrl form;
				static object Get(string name) { return typeof(WM3Ctrl.frmCtrl).GetField(name, BF).GetValue(form); }
				static void Set(string name, object value) { typeof(WM3Ctrl.frmCtrl).GetField(name, BF).SetValue(form, value); }
				static void Call(string name, params object[] args) { typeof(WM3Ctrl.frmCtrl).GetMethod(name, BF).Invoke(form, args); }
				static void Main(string[] args) {
					string dir = args[0];
					form = new WM3Ctrl.frmCtrl();
					Timer timer = new Timer { Interval = 100 };
					timer.Tick += (s, e) => { foreach (Form f in Application.OpenForms) if (f != form) { Console.WriteLine("MessageBox: " + f.Text); f.Close(); break; } };
					timer.Start();
			""" + body + """
					Environment.Exit(0);
				}
			}
			""");
		// Run asserts a zero exit code, so a compile error in a test body fails the test with
		// mcs's output in the message.
		Run(dir, "mcs", $"-nologo -out:h.exe -r:WM3Ctrl.exe -r:System.Windows.Forms.dll h.cs");
		// xvfb-run -a supplies a virtual X display on a free number so Windows Forms can create
		// windows without a screen; dir becomes args[0] in the harness.
		return (dir, Run(dir, "xvfb-run", $"-a mono h.exe {dir}"));
	}

	private static string Run(string dir, string file, string arguments)
	{
		// Both streams are redirected; standard output is read to its end before standard error,
		// and the two are returned joined.
		ProcessStartInfo startInfo = new(file, arguments) { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
		// The child process must not inherit WaveManagerV3_BINPATH from the test environment.
		startInfo.Environment.Remove("WaveManagerV3_BINPATH");
		using Process process = Process.Start(startInfo);
		string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
		process.WaitForExit();
		Assert.True(process.ExitCode == 0, file + ": " + output);
		return output;
	}

	[Fact]
	public void GenerateAppSettings_WritesHttpAndHttpsEndpointsFromTheForm()
	{
		var (dir, _) = RunForm("""
			((CheckBox)Get("checkHttp")).Checked = true;
			((TextBox)Get("textIpHttp")).Text = "127.0.0.1";
			((NumericUpDown)Get("updownPortHttp")).Value = 5080;
			((CheckBox)Get("checkHttps")).Checked = true;
			((TextBox)Get("textIpHttps")).Text = "localhost";
			((NumericUpDown)Get("updownPortHttps")).Value = 5443;
			((TextBox)Get("textSubject")).Text = "CN=wm";
			((CheckBox)Get("checkAllowInvalid")).Checked = true;
			Call("GenerateAppSettings", dir + "/appsettings.Production.json");
			""");

		JsonNode endpoints = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "appsettings.Production.json")))["Kestrel"]["Endpoints"];
		Assert.Equal("http://127.0.0.1:5080", (string)endpoints["Http"]["Url"]);
		Assert.Equal("https://localhost:5443", (string)endpoints["Https"]["Url"]);
		// The certificate object is compared as serialized JSON, so its property order and the
		// Store and Location values that the test never sets must match exactly.
		Assert.Equal("""{"Subject":"CN=wm","Store":"My","Location":"LocalMachine","AllowInvalid":true}""", endpoints["Https"]["Certificate"].ToJsonString());
	}

	[Fact]
	public void StartService_WithoutHttpMode_IsRefusedAndWritesNothing()
	{
		var (dir, output) = RunForm("""
			((CheckBox)Get("checkHttp")).Checked = false;
			((CheckBox)Get("checkHttps")).Checked = false;
			Set("KestrelConfigFilePath", dir + "/appsettings.Production.json");
			Call("StartService_Click", null, EventArgs.Empty);
			""");

		// Single requires exactly one MessageBox line, so the refusal must show one dialog and no
		// other.
		Assert.Equal("MessageBox: Configuration Error", output.Split('\n').Single(line => line.StartsWith("MessageBox:")));
		Assert.False(File.Exists(Path.Combine(dir, "appsettings.Production.json")));
	}

	/// <summary>
	/// Combo index 0 gives PostgreSql and index 1 gives MsSql. osRelated is the host, port and
	/// credential part, expected base64-encoded in both OsRelated entries; global is the rest,
	/// stored as plain text in both Global entries.
	/// </summary>
	[Theory]
	[InlineData(0, "PostgreSql", "Host=127.0.0.1;Port=5433;Username=wm;Password=pw", "Database=wmdb;Timeout=30;Command Timeout=30;")]
	[InlineData(1, "MsSql", "Data Source=127.0.0.1,5433;User ID=wm;Password=pw", "Initial Catalog=wmdb;Connect Timeout=30;Command Timeout=30;Encrypt=False;TrustServerCertificate=False;ApplicationIntent=ReadWrite;MultiSubnetFailover=False;")]
	public void UpdateDatabaseSettings_ReplacesEngineAndConnectionStrings(int engineIndex, string engine, string osRelated, string global)
	{
		// The triple-dollar raw string keeps the harness code's single braces literal, while the
		// triple braces insert engineIndex.
		var (dir, _) = RunForm($$$"""
			System.IO.File.WriteAllText(dir + "/appsettings.json", "{\"Logging\":{},\"ConnectionStrings\":{\"Old\":\"x\"}}");
			Set("DatabaseConfigFilePath", dir + "/appsettings.json");
			((ComboBox)Get("databaseSettingsTypeInput")).SelectedIndex = {{{engineIndex}}};
			((TextBox)Get("databaseSettingsHostInput")).Text = "127.0.0.1";
			((NumericUpDown)Get("databaseSettingsPortInput")).Value = 5433;
			((TextBox)Get("databaseSettingsUsernameInput")).Text = "wm";
			((TextBox)Get("databaseSettingsPasswordInput")).Text = "pw";
			((TextBox)Get("databaseSettingsDatabaseNameInput")).Text = "wmdb";
			Call("UpdateDatabaseServerConnectionStringAppSettings");
			""");

		JsonNode root = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "appsettings.json")));
		// Logging must survive, so only ConnectionStrings and DataBaseEngine are replaced. The
		// whole ConnectionStrings object is compared, so the old "Old" entry must be gone.
		Assert.NotNull(root["Logging"]);
		Assert.Equal(engine, (string)root["DataBaseEngine"]);
		string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(osRelated));
		Assert.Equal(new JsonObject { ["OsRelatedOperationalContext"] = encoded, ["OsRelatedSyslogContext"] = encoded, ["GlobalOperationalContext"] = global, ["GlobalSyslogContext"] = global }.ToJsonString(), root["ConnectionStrings"].ToJsonString());
	}

	[Fact]
	public void UpdateDatabaseSettings_CredentialsWithSemicolons_ReadBackUnchanged()
	{
		var (_, output) = RunForm("""
			System.IO.File.WriteAllText(dir + "/appsettings.json", "{}");
			Set("DatabaseConfigFilePath", dir + "/appsettings.json");
			((ComboBox)Get("databaseSettingsTypeInput")).SelectedIndex = 0;
			((TextBox)Get("databaseSettingsHostInput")).Text = "127.0.0.1";
			((TextBox)Get("databaseSettingsUsernameInput")).Text = "wm;admin";
			((TextBox)Get("databaseSettingsPasswordInput")).Text = "p=w;d";
			((TextBox)Get("databaseSettingsDatabaseNameInput")).Text = "wmdb";
			Call("UpdateDatabaseServerConnectionStringAppSettings");
			Call("LoadDatabaseServerParamters", true);
			Console.WriteLine("Username: " + ((Label)Get("configuredDatabaseServerUsernameOutput")).Text);
			""");

		// The username holds a semicolon and the password an equals sign and a semicolon; after
		// saving and reloading, the displayed username must be exactly "wm;admin".
		Assert.Contains("Username: wm;admin\n", output);
	}

	[Fact]
	public void CreateDatabase_WithoutServerBinary_ReportsTheFailureAndEnablesTheButtonAgain()
	{
		// No database type is chosen here, and creation must fail with a "Database creation"
		// dialog while databaseSettingsCreateButton is enabled again afterwards.
		var (_, output) = RunForm("""
			System.IO.File.WriteAllText(dir + "/appsettings.json", "{}");
			Set("DatabaseConfigFilePath", dir + "/appsettings.json");
			((TextBox)Get("databaseSettingsHostInput")).Text = "127.0.0.1";
			((TextBox)Get("databaseSettingsUsernameInput")).Text = "wm";
			((TextBox)Get("databaseSettingsPasswordInput")).Text = "pw";
			((TextBox)Get("databaseSettingsDatabaseNameInput")).Text = "wmdb";
			Call("databaseSettingsCreateButton_Click", null, EventArgs.Empty);
			Console.WriteLine("Enabled: " + ((Button)Get("databaseSettingsCreateButton")).Enabled);
			""");

		Assert.Equal("MessageBox: Database creation", output.Split('\n').Single(line => line.StartsWith("MessageBox:")));
		Assert.Contains("Enabled: True", output);
	}

	[Fact]
	public void Exit_AnsweredNo_KeepsPollingTheService()
	{
		// With AppClose set and timer1 off, the closing handler asks for confirmation. The harness
		// closes that dialog without a Yes, and timer1 must then be enabled again.
		var (_, output) = RunForm("""
			Set("AppClose", true);
			((Timer)Get("timer1")).Enabled = false;
			Call("Form1_FormClosing", null, new FormClosingEventArgs(CloseReason.UserClosing, false));
			Console.WriteLine("Polling: " + ((Timer)Get("timer1")).Enabled);
			""");

		Assert.Equal("MessageBox: WaveManagerV3 Service Control", output.Split('\n').Single(line => line.StartsWith("MessageBox:")));
		Assert.Contains("Polling: True", output);
	}
}

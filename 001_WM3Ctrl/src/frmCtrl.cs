/*
 * Runs a tray-resident controller for a Windows service and the server executable beside it. Start
 * saves the HTTP and HTTPS listener settings into the executable's appSettings, rewrites a Kestrel
 * endpoints JSON file from the controls and starts the service. A one-second timer polls the
 * service status, enables controls to match and restarts the service unless Stop was used.
 * Database settings sit in another JSON file; the form rewrites it and runs the server executable
 * with a switch, reading success from the exit code. Form1_Load must run first, since it sets the
 * folder, the mode flag and every file path.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Configuration;
using System.Data.Common;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Npgsql;
using Microsoft.Data.SqlClient;

namespace WM3Ctrl;

public class frmCtrl : Form
{

	/// <summary>
	/// File names joined straight onto ProgramPath in Form1_Load, so ProgramPath has to end in a
	/// separator for these to name files inside that folder.
	/// </summary>
	private const string FileNameAppSettings = "appsettings.json";
	private const string FileNameAppSettingsDev = "appsettings.Development.json";
	private const string FileNameAppSettingsProd = "appsettings.Production.json";
	private const string ServerBinary = "Allanor.WaveManager.Server.exe";
	/// <summary>
	/// Set once in Form1_Load from DefineProgramPath; every path below is built from it.
	/// </summary>
	private string ProgramPath;
	/// <summary>
	/// Target of GenerateAppSettings: the Development file in development mode, the Production file
	/// otherwise.
	/// </summary>
	private string KestrelConfigFilePath;
	/// <summary>
	/// Holds DataBaseEngine and ConnectionStrings, read by LoadDatabaseServerParamters and
	/// rewritten by UpdateDatabaseServerConnectionStringAppSettings.
	/// </summary>
	private string DatabaseConfigFilePath;
	/// <summary>
	/// Executable run by StartServer; assigned only in the non-development branch of Form1_Load.
	/// </summary>
	private string ServerBinaryConfigFilePath;
	/// <summary>
	/// Written as a side effect of DefineProgramPath, so it is only meaningful after that call.
	/// </summary>
	private bool bDev;
	/// <summary>
	/// Mode flags filled by LoadKestrelParamters and kept in step with the check boxes by their
	/// CheckedChanged handlers; StartService_Click refuses to start when both are false and
	/// GenerateAppSettings picks its JSON shape from them.
	/// </summary>
	private bool bHttp;
	private int PortHttp;
	private string IpHttp;
	private bool bHttps;
	private int PortHttps;
	private string IpHttps;
	/// <summary>
	/// While false, any close request only hides the form to the tray; the Exit menu item sets it
	/// to true.
	/// </summary>
	private bool AppClose = false;
	/// <summary>
	/// Positions of the engine names in databaseSettingsTypeInput; InitializeComponent inserts the
	/// items at exactly these indexes, so the two must change together.
	/// </summary>
	internal const int POSTGRE_SQL_INDEX = 0;
	internal const int SQL_SERVER_INDEX = 1;
	private StringBuilder url = new("http://");
	/// <summary>
	/// Fixed certificate store values, written into the HTTPS Certificate section and added to
	/// appSettings only when missing.
	/// </summary>
	private readonly string Store = "My";
	private readonly string StoreLocation = "LocalMachine";
	/// <summary>
	/// Starts true so the timer does not start the service at launch; only a successful
	/// StartWaveManagerService clears it, and Stop or a failed start sets it again.
	/// </summary>
	private bool IsManuallyStopped = true;

	public frmCtrl()
	{
		// InitializeComponent must come first: InitializeDisplaySttings positions the form from
		// the Width and Height it sets.
		InitializeComponent();
		InitializeDisplaySttings();
	}

	private void Form1_Load(object sender, EventArgs e)
	{
		InitializeDisplaySttings();

		// DefineProgramPath sets bDev, so the branch below must follow this call.
		ProgramPath = DefineProgramPath();
		if (bDev)
		{
			KestrelConfigFilePath = ProgramPath + FileNameAppSettingsDev;
			DatabaseConfigFilePath = ProgramPath + FileNameAppSettings;
		}
		else
		{
			KestrelConfigFilePath = ProgramPath + FileNameAppSettingsProd;
			DatabaseConfigFilePath = ProgramPath + FileNameAppSettings;
			ServerBinaryConfigFilePath = ProgramPath + ServerBinary;
		}
		timer1.Enabled = true;
		// LoadKestrelParamters copies StartService.Enabled into the settings controls; at this
		// point that is still the designer default, until the first timer tick sets it from the
		// service status.
		LoadKestrelParamters();
		// Called with no argument, so it runs the server executable with --test-connection and
		// blocks until that process exits.
		LoadDatabaseServerParamters();
	}

	/// <summary>
	/// Locates the server folder from the startup path. A segment equal to "Allanor.WaveManager"
	/// sets development mode and yields its Server subfolder, e.g.
	/// "D:\src\Allanor.WaveManager\Utility\bin" gives "D:\src\Allanor.WaveManager\Server\". A
	/// "ServiceController" segment met first yields the path before it, ending in a separator.
	/// </summary>
	private string DefineProgramPath()
	{
		string Path = "";
		string[] s = Application.StartupPath.Split('\\');

		bDev = false;
		foreach (string c in s)
		{
			// A backslash goes in before every segment after the first, so the segments are joined
			// again with backslashes.
			if (Path.Length > 0)
			{
				Path += "\\";
			}

			if (c == "Allanor.WaveManager")
			{
				Path += c + "\\Server\\";
				bDev = true;
				break;
			}
			else
			{
				if (c == "ServiceController")
				{
					Path += "\\";
					bDev = false;
					break;
				}
			}

			// When neither segment is found, the loop rebuilds the whole startup path and returns
			// it with no trailing separator.
			Path += c;
		}
		return Path;
	}

	private void StartService_Click(System.Object sender, System.EventArgs e)
	{
		if (!bHttp && !bHttps)
		{
			string Message = "You must select at least an http mode !";
			string Title = "Configuration Error";
			MessageBoxButtons Buttons = MessageBoxButtons.OK;
			MessageBoxEx.Show(this, Message, Title, Buttons, MessageBoxIcon.Exclamation);
			return;
		}

		// Order matters: the settings are stored, then the Kestrel file is rebuilt from the
		// current controls, and only then is the service started, so it reads the new endpoints.
		SaveKestrelParameters();
		GenerateAppSettings(KestrelConfigFilePath);
		StartWaveManagerService();
	}

	private void StartWaveManagerService()
	{
		ServiceController service = new("WaveManagerV3");
		try
		{
			service.Start();
			// The UI blocks until the service reports Running, or gives up once it falls back to
			// Stopped.
			while (true)
			{
				try
				{
					// Each wait lasts one timer interval (1000 ms). A timeout is swallowed only
					// while the status is not Stopped; once it reads Stopped the filter fails, the
					// exception reaches the outer catch, and the restart flag is disarmed.
					service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(timer1.Interval));
					break;
				}
				catch (System.ServiceProcess.TimeoutException) when (service.Status != ServiceControllerStatus.Stopped)
				{
				}
			}
			IsManuallyStopped = false;
		}
		catch (Exception ex)
		{
			// A failed start disarms the auto-restart, so ticks do not retry while the message is shown.
			IsManuallyStopped = true;
			MessageBox.Show("Could not start the WaveManagerV3 service. Exception: " + ex.Message);
		}
	}

	private void StopService_Click(System.Object sender, System.EventArgs e)
	{
		// Set before stopping so that the first tick that sees Stopped does not start the service
		// again.
		IsManuallyStopped = true;
		StopWaveManagerService();
		// Re-reads the stored settings into the controls; StartService is still disabled here, so
		// the controls stay locked until a tick sees Stopped.
		LoadKestrelParamters();
	}

	private void StopWaveManagerService()
	{

		ServiceController service = new("WaveManagerV3");
		try
		{
			service.Stop();
			// No timeout here; the UI blocks until the service reports Stopped.
			service.WaitForStatus(ServiceControllerStatus.Stopped);
		}
		catch (Exception ex)
		{
			MessageBox.Show("Could not start the WaveManagerV3 service. Exception: " + ex.Message);
		}
	}

	private void Form1_FormClosing(object sender, FormClosingEventArgs e)
	{
		// With the control box off, requests reach here through Close calls; until Exit has set
		// AppClose, the close is cancelled and the form goes back to the tray.
		if (AppClose == false)
		{
			WindowState = FormWindowState.Minimized;
			Hide();
			Nfi.Visible = true;
			e.Cancel = true;
		}
		else
		{
			DialogResult result = MessageBox.Show(this, "Are you sure you want to close the application ?", "WaveManagerV3 Service Control", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			if (result == DialogResult.Yes)
			{
				e.Cancel = false;
				Nfi.Visible = false;
				ServiceController service = new("WaveManagerV3");
				// A fresh controller reads the current status; the settings are saved from the
				// controls only when the service is Running at that moment.
				if (service.Status == ServiceControllerStatus.Running)
				{
					SaveKestrelParameters();
				}
			}
			else
			{
				e.Cancel = true;
				Nfi.Visible = true;
				// Exit stopped the timer before calling Close, so declining must start status
				// polling again.
				timer1.Enabled = true;
			}
		}

	}

	private void Form1_FormDeactivated(object sender, EventArgs e)
	{
		// Losing focus sends the form back to the tray; a double-click on the tray icon brings it
		// back.
		WindowState = FormWindowState.Minimized;
		Hide();
	}

	/// <summary>
	/// Each key is added when missing and overwritten otherwise, with the values taken from the
	/// controls; ports are stored as the spin box text, e.g. "5000".
	/// </summary>
	private void SaveKestrelParameters()
	{
		Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
		KeyValueConfigurationCollection settings = config.AppSettings.Settings;

		if (settings["Http"] == null)
			settings.Add("Http", checkHttp.Checked.ToString());
		else
			settings["Http"].Value = checkHttp.Checked.ToString();

		if (settings["PortHttp"] == null)
			settings.Add("PortHttp", updownPortHttp.Text);
		else
			settings["PortHttp"].Value = updownPortHttp.Text;

		if (settings["IpHttp"] == null)
			settings.Add("IpHttp", textIpHttp.Text);
		else
			settings["IpHttp"].Value = textIpHttp.Text;

		if (settings["Https"] == null)
			settings.Add("Https", checkHttps.Checked.ToString());
		else
			settings["Https"].Value = checkHttps.Checked.ToString();

		if (settings["PortHttps"] == null)
			settings.Add("PortHttps", updownPortHttps.Text);
		else
			settings["PortHttps"].Value = updownPortHttps.Text;

		if (settings["IpHttps"] == null)
			settings.Add("IpHttps", textIpHttps.Text);
		else
			settings["IpHttps"].Value = textIpHttps.Text;

		if (settings["Subject"] == null)
			settings.Add("Subject", textSubject.Text);
		else
			settings["Subject"].Value = textSubject.Text;

		// Store and Location are only added, never overwritten, so a value edited in the config
		// file survives later saves.
		if (settings["Store"] == null)
			settings.Add("Store", Store);

		if (settings["Location"] == null)
			settings.Add("Location", StoreLocation);

		if (settings["AllowInvalid"] == null)
			settings.Add("AllowInvalid", checkAllowInvalid.Checked.ToString());
		else
			settings["AllowInvalid"].Value = checkAllowInvalid.Checked.ToString();

		// RefreshSection drops the cached appSettings, so later ConfigurationManager.AppSettings
		// reads in LoadKestrelParamters see what was just saved.
		config.Save(ConfigurationSaveMode.Modified);
		ConfigurationManager.RefreshSection(config.AppSettings.SectionInformation.Name);
	}

	private void LoadKestrelParamters()
	{
		string v = ConfigurationManager.AppSettings.Get("Http");
		// A missing or unparsable value falls back to HTTP off and port 5000.
		if (!bool.TryParse(v, out bHttp))
			bHttp = false;

		if (!int.TryParse(ConfigurationManager.AppSettings.Get("PortHttp"), out PortHttp))
			PortHttp = 5000;
		IpHttp = ConfigurationManager.AppSettings.Get("IpHttp");

		if (!bool.TryParse(ConfigurationManager.AppSettings.Get("Https"), out bHttps))
			bHttps = false;

		if (!int.TryParse(ConfigurationManager.AppSettings.Get("PortHttps"), out int PortHttps))
			PortHttps = 5001;

		string IpHttps = ConfigurationManager.AppSettings.Get("IpHttps");
		textSubject.Text = ConfigurationManager.AppSettings.Get("Subject");
		if (!bool.TryParse(ConfigurationManager.AppSettings.Get("AllowInvalid"), out bool AllowInvalid))
			AllowInvalid = false;

		// Only a missing Http key, not an unparsable one, counts as a first run: HTTP on
		// localhost:5000 is forced and SaveKestrelParameters writes the settings.
		if (v == null)
		{
			bHttp = true;
			PortHttp = 5000;
			IpHttp = "localhost";
			SaveKestrelParameters();
		}

		checkHttp.Checked = bHttp;
		grpServerHttp.Enabled = bHttp;
		// The address and port controls are refreshed only for enabled modes; a disabled mode
		// keeps whatever the controls held. Each port must lie in its spin box's 80 to 65535
		// range, or the Value setter throws.
		if (bHttp)
		{
			textIpHttp.Text = IpHttp;
			updownPortHttp.Value = PortHttp;
		}
		checkHttps.Checked = bHttps;
		grpServerHttps.Enabled = bHttps;
		if (bHttps)
		{
			textIpHttps.Text = IpHttps;
			updownPortHttps.Value = PortHttps;
		}
		checkAllowInvalid.Checked = AllowInvalid;

		// Mirrors the timer: the settings can be edited only while Start is enabled, and each
		// server group also needs its mode checked.
		checkHttp.Enabled = StartService.Enabled;
		checkHttps.Enabled = StartService.Enabled;
		grpServerHttp.Enabled = StartService.Enabled && bHttp;
		grpServerHttps.Enabled = StartService.Enabled && bHttps;
		grpCertificat.Enabled = StartService.Enabled && bHttps;

		configuredDatabaseServerGroupBox.Enabled = StartService.Enabled;
		newDatabaseServerGroupBox.Enabled = StartService.Enabled;
	}

	private void CloseMenuItem_Opening(object sender, EventArgs e)
	{
		// Stopping the timer keeps status polls from running while the confirmation box pumps
		// messages; FormClosing turns it back on if the user declines.
		timer1.Enabled = false;
		AppClose = true;
		Close();
	}

	/// <summary>
	/// Collects the IPv4 unicast addresses of every interface of the given type that is Up, in
	/// enumeration order; gives an empty array when there are none.
	/// </summary>
	public static string[] GetAllLocalIPv4(NetworkInterfaceType _type)
	{
		List<string> ipAddrList = new List<string>();
		foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
		{
			if (item.NetworkInterfaceType == _type && item.OperationalStatus == OperationalStatus.Up)
			{
				foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
				{
					if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
					{
						ipAddrList.Add(ip.Address.ToString());
					}
				}
			}
		}

		return ipAddrList.ToArray();
	}

	private void GenerateAppSettings(string filename)
	{
		if ((!bHttp) & (bHttps == true))
		{
			// Every HTTPS endpoint carries a Certificate object holding the subject text, the
			// fixed store and location, and the Allow invalid flag.
			JObject obj = new(new JProperty(
					"Kestrel",
					new JObject(new JProperty("Endpoints",
						new JObject(new JProperty("Https",
						new JObject(
								new JProperty("Url", "https://" + textIpHttps.Text + ":" + updownPortHttps.Value.ToString()),
								new JProperty("Certificate",
								new JObject(
										new JProperty("Subject", textSubject.Text),
										new JProperty("Store", Store),
										new JProperty("Location", StoreLocation),
										new JProperty("AllowInvalid", checkAllowInvalid.Checked)
									)
								)
							)))))));
			File.WriteAllText(filename, obj.ToString());
		}
		else if ((bHttp == true) && (!bHttps))
		{
			JObject obj = new(new JProperty(
					"Kestrel",
					new JObject(new JProperty("Endpoints",
						new JObject(new JProperty("Http",
							new JObject(
								new JProperty("Url", "http://" + textIpHttp.Text + ":" + updownPortHttp.Value.ToString())))
						)))));
			File.WriteAllText(filename, obj.ToString());
		}
		else if ((bHttp == true) && (bHttps == true))
		{
			JObject obj = new(new JProperty(
					"Kestrel",
					new JObject(new JProperty("Endpoints",
						new JObject(
								new JProperty("Http",
									new JObject(
										new JProperty("Url", "http://" + textIpHttp.Text + ":" + updownPortHttp.Value.ToString()))),
								new JProperty("Https",
									new JObject(
										new JProperty("Url", "https://" + textIpHttps.Text + ":" + updownPortHttps.Value.ToString()),
										new JProperty("Certificate",
											new JObject(
												new JProperty("Subject", textSubject.Text),
												new JProperty("Store", Store),
												new JProperty("Location", StoreLocation),
												new JProperty("AllowInvalid", checkAllowInvalid.Checked)
											)
										)
									)))))));
			File.WriteAllText(filename, obj.ToString());
		}

	}

	private void AboutMenuItem_Click(System.Object sender, System.EventArgs e)
	{
		string Message = "Program to manage WaveManagerV3" + Environment.NewLine + "Version 1.0";
		string Title = "About";
		MessageBoxButtons Buttons = MessageBoxButtons.OK;
		MessageBoxIcon Icon = MessageBoxIcon.Information;
		MessageBox.Show(Message, Title, Buttons, Icon);
	}

	private void timer1_Tick(System.Object sender, System.EventArgs e)
	{
		// A new controller on each tick reads the current status. Only Stopped enables Start and
		// the settings; Running enables only Stop; the other states disable both buttons and all
		// settings.
		ServiceController service = new("WaveManagerV3");
		ServiceControllerStatus status = service.Status;

		switch (status)
		{
			case ServiceControllerStatus.Stopped:
				Label2.Text = "Stopped";
				StopService.Enabled = false;
				StartService.Enabled = true;
				checkHttp.Enabled = true;
				checkHttps.Enabled = true;
				// In the Stopped state the server groups follow the mode flags, so an unchecked
				// mode stays greyed out.
				grpServerHttp.Enabled = bHttp;
				grpServerHttps.Enabled = bHttps;
				grpCertificat.Enabled = bHttps;
				configuredDatabaseServerGroupBox.Enabled = true;
				newDatabaseServerGroupBox.Enabled = true;
				// Auto-restart: once this tool has started the service, any Stopped state seen
				// here starts it again unless the Stop button was used or a start failed. The
				// restart blocks the UI until the service reports Running or falls back to Stopped.
				if (!IsManuallyStopped)
					StartWaveManagerService();
				break;
			case ServiceControllerStatus.StartPending:
				Label2.Text = "StartPending";
				StopService.Enabled = false;
				StartService.Enabled = false;
				grpServerHttp.Enabled = false;
				grpServerHttps.Enabled = false;
				grpCertificat.Enabled = false;
				checkHttp.Enabled = false;
				checkHttps.Enabled = false;
				configuredDatabaseServerGroupBox.Enabled = false;
				newDatabaseServerGroupBox.Enabled = false;
				break;
			case ServiceControllerStatus.StopPending:
				Label2.Text = "StopPending";
				StopService.Enabled = false;
				StartService.Enabled = false;
				grpServerHttp.Enabled = false;
				grpServerHttps.Enabled = false;
				grpCertificat.Enabled = false;
				checkHttp.Enabled = false;
				checkHttps.Enabled = false;
				configuredDatabaseServerGroupBox.Enabled = false;
				newDatabaseServerGroupBox.Enabled = false;
				break;
			case ServiceControllerStatus.Running:
				Label2.Text = "Running";
				StopService.Enabled = true;
				StartService.Enabled = false;
				grpServerHttp.Enabled = false;
				grpServerHttps.Enabled = false;
				grpCertificat.Enabled = false;
				checkHttp.Enabled = false;
				checkHttps.Enabled = false;
				configuredDatabaseServerGroupBox.Enabled = false;
				newDatabaseServerGroupBox.Enabled = false;
				break;
			case ServiceControllerStatus.ContinuePending:
				Label2.Text = "ContinuePending";
				// This state does not touch StopService, so that button keeps whatever the
				// previous tick set.
				StartService.Enabled = false;
				grpServerHttp.Enabled = false;
				grpServerHttps.Enabled = false;
				grpCertificat.Enabled = false;
				checkHttp.Enabled = false;
				checkHttps.Enabled = false;
				configuredDatabaseServerGroupBox.Enabled = false;
				newDatabaseServerGroupBox.Enabled = false;
				break;
			case ServiceControllerStatus.PausePending:
				Label2.Text = "PausePending";
				StartService.Enabled = false;
				StopService.Enabled = false;
				grpServerHttp.Enabled = false;
				grpServerHttps.Enabled = false;
				grpCertificat.Enabled = false;
				checkHttp.Enabled = false;
				checkHttps.Enabled = false;
				configuredDatabaseServerGroupBox.Enabled = false;
				newDatabaseServerGroupBox.Enabled = false;
				break;
			case ServiceControllerStatus.Paused:
				Label2.Text = "Paused";
				StartService.Enabled = false;
				StopService.Enabled = false;
				grpServerHttp.Enabled = false;
				grpServerHttps.Enabled = false;
				grpCertificat.Enabled = false;
				checkHttp.Enabled = false;
				checkHttps.Enabled = false;
				configuredDatabaseServerGroupBox.Enabled = false;
				newDatabaseServerGroupBox.Enabled = false;
				break;
			default:
				Label2.Text = "Unknown";
				StartService.Enabled = false;
				StopService.Enabled = false;
				grpServerHttp.Enabled = false;
				grpServerHttps.Enabled = false;
				grpCertificat.Enabled = false;
				checkHttp.Enabled = false;
				checkHttps.Enabled = false;
				configuredDatabaseServerGroupBox.Enabled = false;
				newDatabaseServerGroupBox.Enabled = false;
				break;

		}

	}

	private void Nfi_MouseDoubleClick(object sender, MouseEventArgs e)
	{
		// Show must come before the state change, since the form was hidden as well as minimized.
		Show();
		WindowState = FormWindowState.Normal;
	}

	private void checkHttp_CheckedChanged(object sender, EventArgs e)
	{
		// Keeps the flag used by StartService_Click and GenerateAppSettings in step with the box.
		bHttp = checkHttp.Checked;
		grpServerHttp.Enabled = bHttp;
	}

	private void checkHttps_CheckedChanged(object sender, EventArgs e)
	{
		// The certificate group follows the HTTPS mode because only HTTPS endpoints use a
		// certificate.
		bHttps = checkHttps.Checked;
		grpServerHttps.Enabled = bHttps;
		grpCertificat.Enabled = bHttps;
	}


	private void databaseSettingsTestButton_Click(object sender, EventArgs e)
	{
		// The button stays disabled while StartServer blocks the UI thread; exit code 0 from
		// --test-connection counts as reachable.
		databaseSettingsTestButton.Enabled = false;

		if (StartServer("--test-connection"))
		{
			string message = "The configured database server is accessible";
			string title = "Database server access";
			MessageBoxButtons buttons = MessageBoxButtons.OK;
			MessageBoxEx.Show(this, message, title, buttons, MessageBoxIcon.Information);
		}
		else
		{
			string message = "The configured database server is not accessible";
			string title = "Database server access";
			MessageBoxButtons buttons = MessageBoxButtons.OK;
			MessageBoxEx.Show(this, message, title, buttons, MessageBoxIcon.Error);
		}

		databaseSettingsTestButton.Enabled = true;
	}

	private void databaseSettingsResetButton_Click(object sender, EventArgs e)
	{
		string message = string.Empty;
		string title = string.Empty;

		message = "Do you really want to delete the database ?";
		title = "Database deletion";

		// Nothing runs unless the user answers Yes; the uninstall result comes only from the
		// process exit code.
		if (MessageBoxEx.Show(this, message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
		{
			return;
		}

		databaseSettingsResetButton.Enabled = false;

		if (StartServer("--uninstall"))
		{
			message = "The configured database has been reset successfully";
			title = "Database deletion";
			MessageBoxEx.Show(this, message, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
		else
		{
			message = "Cannot reset the configured database";
			title = "Database deletion";
			MessageBoxEx.Show(this, message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		databaseSettingsResetButton.Enabled = true;
	}

	private void databaseSettingsCreateButton_Click(object sender, EventArgs e)
	{
		databaseSettingsCreateButton.Enabled = false;

		// The port is not checked because its spin box always has a value; a blank host, user,
		// password or name stops before any file is touched.
		if (string.IsNullOrEmpty(databaseSettingsHostInput.Text)
			|| string.IsNullOrEmpty(databaseSettingsUsernameInput.Text)
			|| string.IsNullOrEmpty(databaseSettingsPasswordInput.Text)
			|| string.IsNullOrEmpty(databaseSettingsDatabaseNameInput.Text))
		{
			string message = "You must specify a valid database server parameters !";
			string title = "Database server creation error";
			MessageBoxButtons buttons = MessageBoxButtons.OK;
			MessageBoxEx.Show(this, message, title, buttons, MessageBoxIcon.Error);
			databaseSettingsCreateButton.Enabled = true;
			return;
		}

		// The file is rewritten before the --install run, so the executable reads the new
		// connection; it is not restored if that run fails.
		UpdateDatabaseServerConnectionStringAppSettings();

		bool databaseServerReachable = StartServer("--install");
		if (databaseServerReachable)
		{
			string message = "A new database connection is configured using the specified parameters";
			string title = "Database creation";
			MessageBoxButtons buttons = MessageBoxButtons.OK;
			MessageBoxEx.Show(this, message, title, buttons, MessageBoxIcon.Information);
		}
		else
		{
			string message = "Cannot configure a new database connection using the specified parameters";
			string title = "Database creation";
			MessageBoxButtons buttons = MessageBoxButtons.OK;
			MessageBoxEx.Show(this, message, title, buttons, MessageBoxIcon.Error);
		}

		// Passing the install result stops the reload from running the executable a second time
		// for a connection test.
		LoadDatabaseServerParamters(databaseServerReachable);

		databaseSettingsCreateButton.Enabled = true;
	}

	private void LoadDatabaseServerParamters(bool? isDatabaseServerReachable = null)
	{
		try
		{
			var root = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(DatabaseConfigFilePath));
			var databaseEngine = root["DataBaseEngine"]?.ToString() ?? string.Empty;
			var connectionStrings = root["ConnectionStrings"];
			var encodedOsRelatedOperationalContextString = connectionStrings["OsRelatedOperationalContext"]?.ToString() ?? string.Empty;
			// The connection string is the plain part followed by the decoded part; the plain part
			// ends in ';', so e.g. "Database=db;Timeout=30;Command Timeout=30;" +
			// "Host=h;Port=5432;Username=u;Password=p" parses as one string.
			var connectionString = (connectionStrings["GlobalOperationalContext"]?.ToString() ?? string.Empty)
										+ Encoding.UTF8.GetString(Convert.FromBase64String(encodedOsRelatedOperationalContextString));

			if (databaseEngine == "PostgreSql")
			{
				var csb = new NpgsqlConnectionStringBuilder(connectionString);
				configuredDatabaseServerEngineOutput.Text = "PostgreSQL";
				configuredDatabaseServerHostOutput.Text = csb.Host;
				configuredDatabaseServerPortOutput.Text = csb.Port.ToString();
				configuredDatabaseServerUsernameOutput.Text = csb.Username;
				configuredDatabaseServerDatabaseNameOutput.Text = csb.Database;
			}
			else if (databaseEngine == "MsSql")
			{
				var csb = new SqlConnectionStringBuilder(connectionString);
				configuredDatabaseServerEngineOutput.Text = "SQL Server";
				// The data source is stored as host,port: "h,1433" shows host "h" and port "1433",
				// and with no comma the port is shown empty.
				configuredDatabaseServerHostOutput.Text = csb.DataSource.Split(',')[0];
				configuredDatabaseServerPortOutput.Text = csb.DataSource.Contains(",") ? csb.DataSource.Split(',')[1] : string.Empty;
				configuredDatabaseServerUsernameOutput.Text = csb.UserID;
				configuredDatabaseServerDatabaseNameOutput.Text = csb.InitialCatalog;
			}

			// An engine other than the two named leaves the labels unchanged but still sets the
			// status. Any exception, such as a missing file, a missing ConnectionStrings node or
			// bad Base64, goes to the console and skips the status update.
			var databaseServerReachable = isDatabaseServerReachable.HasValue ? isDatabaseServerReachable.Value : StartServer("--test-connection");
			configuredDatabaseServerStatusOutput.Text = databaseServerReachable ? "Accessible" : "Not accessible";
			configuredDatabaseServerStatusOutput.BackColor = Color.FromKnownColor(databaseServerReachable ? KnownColor.SpringGreen : KnownColor.OrangeRed);
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
		}
	}

	private void UpdateDatabaseServerConnectionStringAppSettings()
	{
		var root = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(DatabaseConfigFilePath));
		string engine = string.Empty;
		string osRelatedConnectionSettings = string.Empty;
		string globalConnectionSettings = string.Empty;

		if (databaseSettingsTypeInput.SelectedIndex == POSTGRE_SQL_INDEX)
		{
			engine = "PostgreSql";
			// The host, port and credentials part is Base64-encoded below; the database name and
			// timeouts stay plain. Its key names match what the connection string builders in
			// LoadDatabaseServerParamters parse.
			osRelatedConnectionSettings = "Host=" + databaseSettingsHostInput.Text +
											";Port=" + databaseSettingsPortInput.Text +
											";" + ConnectionStringPair("Username", databaseSettingsUsernameInput.Text) +
											";" + ConnectionStringPair("Password", databaseSettingsPasswordInput.Text);
			globalConnectionSettings = "Database=" + databaseSettingsDatabaseNameInput.Text +
											";Timeout=30;Command Timeout=30;";

		}
		else
		{
			engine = "MsSql";
			// Host and port joined by a comma, the form that LoadDatabaseServerParamters splits
			// apart again.
			osRelatedConnectionSettings = "Data Source=" + databaseSettingsHostInput.Text + "," + databaseSettingsPortInput.Text +
											";" + ConnectionStringPair("User ID", databaseSettingsUsernameInput.Text) +
											";" + ConnectionStringPair("Password", databaseSettingsPasswordInput.Text);
			globalConnectionSettings = "Initial Catalog=" + databaseSettingsDatabaseNameInput.Text +
											";Connect Timeout=30;Command Timeout=30;Encrypt=False;TrustServerCertificate=False;" +
											"ApplicationIntent=ReadWrite;MultiSubnetFailover=False;";
		}

		// The same encoded and plain parts go under both the Operational and the Syslog keys. The
		// whole ConnectionStrings node is replaced, so any other keys in it are dropped; other
		// root keys are kept.
		var newCnSettings = new JObject
							{
								new JProperty("OsRelatedOperationalContext", Convert.ToBase64String(Encoding.UTF8.GetBytes(osRelatedConnectionSettings))),
								new JProperty("OsRelatedSyslogContext", Convert.ToBase64String(Encoding.UTF8.GetBytes(osRelatedConnectionSettings))),
								new JProperty("GlobalOperationalContext", globalConnectionSettings),
								new JProperty("GlobalSyslogContext", globalConnectionSettings)
							};

		root["DataBaseEngine"] = engine;
		root["ConnectionStrings"] = newCnSettings;

		File.WriteAllText(DatabaseConfigFilePath, root.ToString());
	}

	private static string ConnectionStringPair(string key, string value)
	{
		var builder = new StringBuilder();
		// The builder starts empty, so no ';' is put in front and callers add their own
		// separators; the value is quoted when it holds characters such as ';', so a password like
		// a;b stays one value.
		DbConnectionStringBuilder.AppendKeyValuePair(builder, key, value);
		return builder.ToString();
	}

	private void databaseSettingsTypeInput_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (databaseSettingsTypeInput.SelectedIndex == POSTGRE_SQL_INDEX)
		{
			// Switching engine sets the usual default port, 5432 or 1433, overwriting any port
			// already typed.
			databaseSettingsPortInput.Value = 5432;
		}
		else
		{
			databaseSettingsPortInput.Value = 1433;
		}
	}

	private bool StartServer(string arguments)
	{
		// No shell and no window: the executable runs hidden with its switch as the only argument.
		var startInfo = new ProcessStartInfo
		{
			FileName = ServerBinaryConfigFilePath,
			Arguments = arguments,
			CreateNoWindow = true,
			UseShellExecute = false
		};

		var process = new Process { StartInfo = startInfo };

		try
		{
			process.Start();
		}
		catch (Exception)
		{
			// A process that cannot be started, for example because the file is missing, counts as
			// failure instead of an exception.
			return false;
		}
		// Waits with no timeout, so the UI thread is blocked until the executable exits.
		process.WaitForExit();

		return process.ExitCode == 0;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Builds the layout. The timer's 1000 ms Interval also sets the wait slice in
	/// StartWaveManagerService; the engine items are inserted at the two index constants;
	/// ControlBox is turned off, so there is no title-bar close button.
	/// </summary>
	private void InitializeComponent()
	{
		components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager resources = new(typeof(frmCtrl));
		StartService = new Button();
		StopService = new Button();
		groupBox1 = new GroupBox();
		Label2 = new Label();
		Label1 = new Label();
		timer1 = new System.Windows.Forms.Timer(components);
		Nfi = new NotifyIcon(components);
		ShowMenuStrip1 = new ContextMenuStrip(components);
		AboutMenuItem = new ToolStripMenuItem();
		CloseMenuItem = new ToolStripMenuItem();
		tabControl1 = new TabControl();
		tabPage1 = new TabPage();
		pictureBox1 = new PictureBox();
		httpGroupBox = new GroupBox();
		checkHttp = new CheckBox();
		grpServerHttp = new GroupBox();
		updownPortHttp = new NumericUpDown();
		textIpHttp = new TextBox();
		label10 = new Label();
		label11 = new Label();
		httpsGroupBox = new GroupBox();
		grpCertificat = new GroupBox();
		checkAllowInvalid = new CheckBox();
		textSubject = new TextBox();
		label5 = new Label();
		checkHttps = new CheckBox();
		grpServerHttps = new GroupBox();
		updownPortHttps = new NumericUpDown();
		textIpHttps = new TextBox();
		label8 = new Label();
		label9 = new Label();
		databaseSettingsTabPage = new TabPage();
		configuredDatabaseServerGroupBox = new GroupBox();
		configuredDatabaseServerEngineLabel = new Label();
		configuredDatabaseServerEngineOutput = new Label();
		configuredDatabaseServerHostLabel = new Label();
		configuredDatabaseServerHostOutput = new Label();
		configuredDatabaseServerPortLabel = new Label();
		configuredDatabaseServerPortOutput = new Label();
		configuredDatabaseServerUsernameLabel = new Label();
		configuredDatabaseServerUsernameOutput = new Label();
		configuredDatabaseServerDatabaseNameLabel = new Label();
		configuredDatabaseServerDatabaseNameOutput = new Label();
		configuredDatabaseServerStatusLabel = new Label();
		configuredDatabaseServerStatusOutput = new Label();
		databaseSettingsResetButton = new Button();
		newDatabaseServerGroupBox = new GroupBox();
		databaseSettingsTypeLabel = new Label();
		databaseSettingsTypeInput = new ComboBox();
		databaseSettingsHostLabel = new Label();
		databaseSettingsHostInput = new TextBox();
		databaseSettingsPortLabel = new Label();
		databaseSettingsPortInput = new NumericUpDown();
		databaseSettingsUsernameLabel = new Label();
		databaseSettingsUsernameInput = new TextBox();
		databaseSettingsPasswordLabel = new Label();
		databaseSettingsPasswordInput = new TextBox();
		databaseSettingsDatabaseNameLabel = new Label();
		databaseSettingsDatabaseNameInput = new TextBox();
		databaseSettingsCreateButton = new Button();
		groupBox1.SuspendLayout();
		ShowMenuStrip1.SuspendLayout();
		tabControl1.SuspendLayout();
		tabPage1.SuspendLayout();
		((ISupportInitialize)pictureBox1).BeginInit();
		httpGroupBox.SuspendLayout();
		grpServerHttp.SuspendLayout();
		((ISupportInitialize)updownPortHttp).BeginInit();
		httpsGroupBox.SuspendLayout();
		grpCertificat.SuspendLayout();
		grpServerHttps.SuspendLayout();
		((ISupportInitialize)updownPortHttps).BeginInit();
		databaseSettingsTabPage.SuspendLayout();
		configuredDatabaseServerGroupBox.SuspendLayout();
		newDatabaseServerGroupBox.SuspendLayout();
		((ISupportInitialize)databaseSettingsPortInput).BeginInit();
		SuspendLayout();
		// 
		// StartService
		// 
		StartService.Location = new Point(8, 18);
		StartService.Name = "StartService";
		StartService.Size = new Size(94, 23);
		StartService.TabIndex = 0;
		StartService.Text = "Start";
		StartService.UseVisualStyleBackColor = true;
		StartService.Click += new EventHandler(StartService_Click);
		// 
		// StopService
		// 
		StopService.Location = new Point(119, 18);
		StopService.Name = "StopService";
		StopService.Size = new Size(100, 23);
		StopService.TabIndex = 1;
		StopService.Text = "Stop";
		StopService.UseVisualStyleBackColor = true;
		StopService.Click += new EventHandler(StopService_Click);
		// 
		// groupBox1
		// 
		groupBox1.Controls.Add(Label2);
		groupBox1.Controls.Add(Label1);
		groupBox1.Controls.Add(StartService);
		groupBox1.Controls.Add(StopService);
		groupBox1.Location = new Point(6, 4);
		groupBox1.Name = "groupBox1";
		groupBox1.Size = new Size(224, 73);
		groupBox1.TabIndex = 2;
		groupBox1.TabStop = false;
		groupBox1.Text = "Service";
		// 
		// Label2
		// 
		Label2.BackColor = SystemColors.ControlLight;
		Label2.Location = new Point(72, 47);
		Label2.Name = "Label2";
		Label2.Size = new Size(147, 18);
		Label2.TabIndex = 10;
		Label2.TextAlign = ContentAlignment.MiddleCenter;
		// 
		// Label1
		// 
		Label1.AutoSize = true;
		Label1.Location = new Point(7, 49);
		Label1.Name = "Label1";
		Label1.Size = new Size(39, 15);
		Label1.TabIndex = 9;
		Label1.Text = "Status";
		// 
		// timer1
		// 
		timer1.Interval = 1000;
		timer1.Tick += new EventHandler(timer1_Tick);
		// 
		// Nfi
		// 
		Nfi.ContextMenuStrip = ShowMenuStrip1;
		Nfi.Icon = ((Icon)(resources.GetObject("Nfi.Icon")));
		Nfi.Text = "WaveManagerV3 Service Control";
		Nfi.Visible = true;
		Nfi.MouseDoubleClick += new MouseEventHandler(Nfi_MouseDoubleClick);
		// 
		// ShowMenuStrip1
		// 
		ShowMenuStrip1.Items.AddRange(new ToolStripItem[] {
            AboutMenuItem,
            CloseMenuItem});
		ShowMenuStrip1.Name = "ShowMenuStrip1";
		ShowMenuStrip1.Size = new Size(108, 48);
		// 
		// AboutMenuItem
		// 
		AboutMenuItem.Name = "AboutMenuItem";
		AboutMenuItem.Size = new Size(107, 22);
		AboutMenuItem.Text = "About";
		AboutMenuItem.Click += new EventHandler(AboutMenuItem_Click);
		// 
		// CloseMenuItem
		// 
		CloseMenuItem.Name = "CloseMenuItem";
		CloseMenuItem.Size = new Size(107, 22);
		CloseMenuItem.Text = "Exit";
		CloseMenuItem.Click += new EventHandler(CloseMenuItem_Opening);
		// 
		// tabControl1
		// 
		tabControl1.Controls.Add(tabPage1);
		tabControl1.Controls.Add(databaseSettingsTabPage);
		tabControl1.Location = new Point(2, 80);
		tabControl1.Name = "tabControl1";
		tabControl1.SelectedIndex = 0;
		tabControl1.Size = new Size(236, 520);
		tabControl1.TabIndex = 21;
		// 
		// tabPage1
		// 
		tabPage1.Controls.Add(pictureBox1);
		tabPage1.Controls.Add(httpGroupBox);
		tabPage1.Controls.Add(httpsGroupBox);
		tabPage1.Location = new Point(4, 24);
		tabPage1.Name = "tabPage1";
		tabPage1.Padding = new Padding(3);
		tabPage1.Size = new Size(228, 492);
		tabPage1.TabIndex = 0;
		tabPage1.Text = "Connection settings";
		tabPage1.UseVisualStyleBackColor = true;
		// 
		// pictureBox1
		// 
		pictureBox1.Image = Allanor.WaveManager.ServiceController.Properties.Resources.logo;
		pictureBox1.Location = new Point(3, 398);
		pictureBox1.Name = "pictureBox1";
		pictureBox1.Size = new Size(220, 46);
		pictureBox1.TabIndex = 3;
		pictureBox1.TabStop = false;
		// 
		// httpGroupBox
		// 
		httpGroupBox.Controls.Add(checkHttp);
		httpGroupBox.Controls.Add(grpServerHttp);
		httpGroupBox.Location = new Point(3, 4);
		httpGroupBox.Name = "httpGroupBox";
		httpGroupBox.Size = new Size(220, 127);
		httpGroupBox.TabIndex = 2;
		httpGroupBox.TabStop = false;
		httpGroupBox.Text = "HTTP";
		// 
		// checkHttp
		// 
		checkHttp.AutoSize = true;
		checkHttp.Location = new Point(9, 19);
		checkHttp.Name = "checkHttp";
		checkHttp.Size = new Size(155, 19);
		checkHttp.TabIndex = 19;
		checkHttp.Text = "Enable HTTP connection";
		checkHttp.UseVisualStyleBackColor = true;
		checkHttp.CheckedChanged += new EventHandler(checkHttp_CheckedChanged);
		// 
		// grpServerHttp
		// 
		grpServerHttp.Controls.Add(updownPortHttp);
		grpServerHttp.Controls.Add(textIpHttp);
		grpServerHttp.Controls.Add(label10);
		grpServerHttp.Controls.Add(label11);
		grpServerHttp.Location = new Point(7, 39);
		grpServerHttp.Name = "grpServerHttp";
		grpServerHttp.Size = new Size(206, 78);
		grpServerHttp.TabIndex = 12;
		grpServerHttp.TabStop = false;
		grpServerHttp.Text = "Server";
		// 
		// updownPortHttp
		// 
		updownPortHttp.Location = new Point(94, 49);
		updownPortHttp.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
		updownPortHttp.Minimum = new decimal(new int[] { 80, 0, 0, 0 });
		updownPortHttp.Name = "updownPortHttp";
		updownPortHttp.Size = new Size(104, 23);
		updownPortHttp.TabIndex = 20;
		updownPortHttp.TextAlign = HorizontalAlignment.Right;
		updownPortHttp.Value = new decimal(new int[] { 5000, 0, 0, 0 });
		// 
		// textIpHttp
		// 
		textIpHttp.Location = new Point(94, 19);
		textIpHttp.Name = "textIpHttp";
		textIpHttp.Size = new Size(103, 23);
		textIpHttp.TabIndex = 23;
		textIpHttp.Text = "localhost";
		// 
		// label10
		// 
		label10.AutoSize = true;
		label10.Location = new Point(6, 51);
		label10.Name = "label10";
		label10.Size = new Size(80, 15);
		label10.TabIndex = 21;
		label10.Text = "Listening port";
		label10.TextAlign = ContentAlignment.MiddleRight;
		// 
		// label11
		// 
		label11.AutoSize = true;
		label11.Location = new Point(6, 23);
		label11.Name = "label11";
		label11.Size = new Size(68, 15);
		label11.TabIndex = 22;
		label11.Text = "Listening IP";
		// 
		// httpsGroupBox
		// 
		httpsGroupBox.Controls.Add(grpCertificat);
		httpsGroupBox.Controls.Add(checkHttps);
		httpsGroupBox.Controls.Add(grpServerHttps);
		httpsGroupBox.Location = new Point(3, 133);
		httpsGroupBox.Name = "httpsGroupBox";
		httpsGroupBox.Size = new Size(219, 228);
		httpsGroupBox.TabIndex = 2;
		httpsGroupBox.TabStop = false;
		httpsGroupBox.Text = "HTTPS";
		// 
		// grpCertificat
		// 
		grpCertificat.Controls.Add(checkAllowInvalid);
		grpCertificat.Controls.Add(textSubject);
		grpCertificat.Controls.Add(label5);
		grpCertificat.Location = new Point(7, 132);
		grpCertificat.Name = "grpCertificat";
		grpCertificat.Size = new Size(205, 87);
		grpCertificat.TabIndex = 23;
		grpCertificat.TabStop = false;
		grpCertificat.Text = "Server certificat";
		// 
		// checkAllowInvalid
		// 
		checkAllowInvalid.AutoSize = true;
		checkAllowInvalid.Location = new Point(9, 57);
		checkAllowInvalid.Name = "checkAllowInvalid";
		checkAllowInvalid.Size = new Size(94, 19);
		checkAllowInvalid.TabIndex = 23;
		checkAllowInvalid.Text = "Allow invalid";
		checkAllowInvalid.UseVisualStyleBackColor = true;
		// 
		// textSubject
		// 
		textSubject.Location = new Point(94, 25);
		textSubject.Name = "textSubject";
		textSubject.Size = new Size(103, 23);
		textSubject.TabIndex = 18;
		// 
		// label5
		// 
		label5.AutoSize = true;
		label5.Location = new Point(7, 29);
		label5.Name = "label5";
		label5.Size = new Size(46, 15);
		label5.TabIndex = 17;
		label5.Text = "Subject";
		// 
		// checkHttps
		// 
		checkHttps.AutoSize = true;
		checkHttps.Location = new Point(8, 19);
		checkHttps.Name = "checkHttps";
		checkHttps.Size = new Size(161, 19);
		checkHttps.TabIndex = 21;
		checkHttps.Text = "Enable HTTPS connection";
		checkHttps.UseVisualStyleBackColor = true;
		checkHttps.CheckedChanged += new EventHandler(checkHttps_CheckedChanged);
		// 
		// grpServerHttps
		// 
		grpServerHttps.Controls.Add(updownPortHttps);
		grpServerHttps.Controls.Add(textIpHttps);
		grpServerHttps.Controls.Add(label8);
		grpServerHttps.Controls.Add(label9);
		grpServerHttps.Location = new Point(6, 41);
		grpServerHttps.Name = "grpServerHttps";
		grpServerHttps.Size = new Size(206, 89);
		grpServerHttps.TabIndex = 20;
		grpServerHttps.TabStop = false;
		grpServerHttps.Text = "Server";
		// 
		// updownPortHttps
		// 
		updownPortHttps.Location = new Point(94, 55);
		updownPortHttps.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
		updownPortHttps.Minimum = new decimal(new int[] { 80, 0, 0, 0 });
		updownPortHttps.Name = "updownPortHttps";
		updownPortHttps.Size = new Size(104, 23);
		updownPortHttps.TabIndex = 20;
		updownPortHttps.TextAlign = HorizontalAlignment.Right;
		updownPortHttps.Value = new decimal(new int[] { 5001, 0, 0, 0 });
		// 
		// textIpHttps
		// 
		textIpHttps.Location = new Point(94, 24);
		textIpHttps.Name = "textIpHttps";
		textIpHttps.Size = new Size(103, 23);
		textIpHttps.TabIndex = 23;
		// 
		// label8
		// 
		label8.AutoSize = true;
		label8.Location = new Point(6, 59);
		label8.Name = "label8";
		label8.Size = new Size(80, 15);
		label8.TabIndex = 21;
		label8.Text = "Listening port";
		label8.TextAlign = ContentAlignment.MiddleRight;
		// 
		// label9
		// 
		label9.AutoSize = true;
		label9.Location = new Point(6, 27);
		label9.Name = "label9";
		label9.Size = new Size(68, 15);
		label9.TabIndex = 22;
		label9.Text = "Listening IP";
		// 
		// databaseSettingsTabPage
		// 
		databaseSettingsTabPage.Controls.Add(configuredDatabaseServerGroupBox);
		databaseSettingsTabPage.Controls.Add(newDatabaseServerGroupBox);
		databaseSettingsTabPage.Location = new Point(4, 24);
		databaseSettingsTabPage.Name = "databaseSettingsTabPage";
		databaseSettingsTabPage.Padding = new Padding(3);
		databaseSettingsTabPage.Size = new Size(228, 492);
		databaseSettingsTabPage.TabIndex = 2;
		databaseSettingsTabPage.Text = "Database settings";
		databaseSettingsTabPage.UseVisualStyleBackColor = true;
		// 
		// configuredDatabaseServerGroupBox
		// 
		configuredDatabaseServerGroupBox.Controls.Add(configuredDatabaseServerEngineLabel);
		configuredDatabaseServerGroupBox.Controls.Add(configuredDatabaseServerEngineOutput);
		configuredDatabaseServerGroupBox.Controls.Add(configuredDatabaseServerHostLabel);
		configuredDatabaseServerGroupBox.Controls.Add(configuredDatabaseServerHostOutput);
		configuredDatabaseServerGroupBox.Controls.Add(configuredDatabaseServerPortLabel);
		configuredDatabaseServerGroupBox.Controls.Add(configuredDatabaseServerPortOutput);
		configuredDatabaseServerGroupBox.Controls.Add(configuredDatabaseServerUsernameLabel);
		configuredDatabaseServerGroupBox.Controls.Add(configuredDatabaseServerUsernameOutput);
		configuredDatabaseServerGroupBox.Controls.Add(configuredDatabaseServerDatabaseNameLabel);
		configuredDatabaseServerGroupBox.Controls.Add(configuredDatabaseServerDatabaseNameOutput);
		configuredDatabaseServerGroupBox.Controls.Add(configuredDatabaseServerStatusLabel);
		configuredDatabaseServerGroupBox.Controls.Add(configuredDatabaseServerStatusOutput);
		configuredDatabaseServerGroupBox.Controls.Add(databaseSettingsResetButton);
		configuredDatabaseServerGroupBox.Location = new Point(2, 4);
		configuredDatabaseServerGroupBox.Name = "configuredDatabaseServerGroupBox";
		configuredDatabaseServerGroupBox.Size = new Size(221, 243);
		configuredDatabaseServerGroupBox.TabIndex = 20;
		configuredDatabaseServerGroupBox.TabStop = false;
		configuredDatabaseServerGroupBox.Text = "Configured database connection";
		// 
		// configuredDatabaseServerEngineLabel
		// 
		configuredDatabaseServerEngineLabel.Location = new Point(3, 23);
		configuredDatabaseServerEngineLabel.Name = "configuredDatabaseServerEngineLabel";
		configuredDatabaseServerEngineLabel.Size = new Size(91, 25);
		configuredDatabaseServerEngineLabel.TabIndex = 43;
		configuredDatabaseServerEngineLabel.Text = "Engine";
		// 
		// configuredDatabaseServerEngineOutput
		// 
		configuredDatabaseServerEngineOutput.BackColor = SystemColors.ControlLight;
		configuredDatabaseServerEngineOutput.Location = new Point(97, 23);
		configuredDatabaseServerEngineOutput.Name = "configuredDatabaseServerEngineOutput";
		configuredDatabaseServerEngineOutput.Size = new Size(115, 25);
		configuredDatabaseServerEngineOutput.TabIndex = 48;
		configuredDatabaseServerEngineOutput.TextAlign = ContentAlignment.MiddleCenter;
		// 
		// configuredDatabaseServerHostLabel
		// 
		configuredDatabaseServerHostLabel.Location = new Point(4, 52);
		configuredDatabaseServerHostLabel.Name = "configuredDatabaseServerHostLabel";
		configuredDatabaseServerHostLabel.Size = new Size(91, 25);
		configuredDatabaseServerHostLabel.TabIndex = 43;
		configuredDatabaseServerHostLabel.Text = "Host";
		// 
		// configuredDatabaseServerHostOutput
		// 
		configuredDatabaseServerHostOutput.BackColor = SystemColors.ControlLight;
		configuredDatabaseServerHostOutput.Location = new Point(97, 54);
		configuredDatabaseServerHostOutput.Name = "configuredDatabaseServerHostOutput";
		configuredDatabaseServerHostOutput.Size = new Size(115, 25);
		configuredDatabaseServerHostOutput.TabIndex = 47;
		configuredDatabaseServerHostOutput.TextAlign = ContentAlignment.MiddleCenter;
		// 
		// configuredDatabaseServerPortLabel
		// 
		configuredDatabaseServerPortLabel.Location = new Point(3, 83);
		configuredDatabaseServerPortLabel.Name = "configuredDatabaseServerPortLabel";
		configuredDatabaseServerPortLabel.Size = new Size(91, 25);
		configuredDatabaseServerPortLabel.TabIndex = 43;
		configuredDatabaseServerPortLabel.Text = "Port";
		// 
		// configuredDatabaseServerPortOutput
		// 
		configuredDatabaseServerPortOutput.BackColor = SystemColors.ControlLight;
		configuredDatabaseServerPortOutput.Location = new Point(97, 85);
		configuredDatabaseServerPortOutput.Name = "configuredDatabaseServerPortOutput";
		configuredDatabaseServerPortOutput.Size = new Size(115, 25);
		configuredDatabaseServerPortOutput.TabIndex = 46;
		configuredDatabaseServerPortOutput.TextAlign = ContentAlignment.MiddleCenter;
		// 
		// configuredDatabaseServerUsernameLabel
		// 
		configuredDatabaseServerUsernameLabel.Location = new Point(3, 115);
		configuredDatabaseServerUsernameLabel.Name = "configuredDatabaseServerUsernameLabel";
		configuredDatabaseServerUsernameLabel.Size = new Size(91, 25);
		configuredDatabaseServerUsernameLabel.TabIndex = 44;
		configuredDatabaseServerUsernameLabel.Text = "Username";
		// 
		// configuredDatabaseServerUsernameOutput
		// 
		configuredDatabaseServerUsernameOutput.BackColor = SystemColors.ControlLight;
		configuredDatabaseServerUsernameOutput.Location = new Point(97, 117);
		configuredDatabaseServerUsernameOutput.Name = "configuredDatabaseServerUsernameOutput";
		configuredDatabaseServerUsernameOutput.Size = new Size(115, 25);
		configuredDatabaseServerUsernameOutput.TabIndex = 49;
		configuredDatabaseServerUsernameOutput.TextAlign = ContentAlignment.MiddleCenter;
		// 
		// configuredDatabaseServerDatabaseNameLabel
		// 
		configuredDatabaseServerDatabaseNameLabel.Location = new Point(4, 147);
		configuredDatabaseServerDatabaseNameLabel.Name = "configuredDatabaseServerDatabaseNameLabel";
		configuredDatabaseServerDatabaseNameLabel.Size = new Size(93, 24);
		configuredDatabaseServerDatabaseNameLabel.TabIndex = 45;
		configuredDatabaseServerDatabaseNameLabel.Text = "Database name";
		// 
		// configuredDatabaseServerDatabaseNameOutput
		// 
		configuredDatabaseServerDatabaseNameOutput.BackColor = SystemColors.ControlLight;
		configuredDatabaseServerDatabaseNameOutput.Location = new Point(97, 149);
		configuredDatabaseServerDatabaseNameOutput.Name = "configuredDatabaseServerDatabaseNameOutput";
		configuredDatabaseServerDatabaseNameOutput.Size = new Size(115, 24);
		configuredDatabaseServerDatabaseNameOutput.TabIndex = 50;
		configuredDatabaseServerDatabaseNameOutput.TextAlign = ContentAlignment.MiddleCenter;
		// 
		// configuredDatabaseServerStatusLabel
		// 
		configuredDatabaseServerStatusLabel.Location = new Point(4, 178);
		configuredDatabaseServerStatusLabel.Name = "configuredDatabaseServerStatusLabel";
		configuredDatabaseServerStatusLabel.Size = new Size(93, 24);
		configuredDatabaseServerStatusLabel.TabIndex = 51;
		configuredDatabaseServerStatusLabel.Text = "Status";
		// 
		// configuredDatabaseServerStatusOutput
		// 
		configuredDatabaseServerStatusOutput.BackColor = SystemColors.ControlLight;
		configuredDatabaseServerStatusOutput.Location = new Point(97, 180);
		configuredDatabaseServerStatusOutput.Name = "configuredDatabaseServerStatusOutput";
		configuredDatabaseServerStatusOutput.Size = new Size(115, 24);
		configuredDatabaseServerStatusOutput.TabIndex = 52;
		configuredDatabaseServerStatusOutput.TextAlign = ContentAlignment.MiddleCenter;
		// 
		// databaseSettingsResetButton
		// 
		databaseSettingsResetButton.Location = new Point(6, 212);
		databaseSettingsResetButton.Name = "databaseSettingsResetButton";
		databaseSettingsResetButton.Size = new Size(206, 23);
		databaseSettingsResetButton.TabIndex = 40;
		databaseSettingsResetButton.Text = "Delete";
		databaseSettingsResetButton.UseVisualStyleBackColor = true;
		databaseSettingsResetButton.Click += new EventHandler(databaseSettingsResetButton_Click);
		// 
		// newDatabaseServerGroupBox
		// 
		newDatabaseServerGroupBox.Controls.Add(databaseSettingsTypeLabel);
		newDatabaseServerGroupBox.Controls.Add(databaseSettingsTypeInput);
		newDatabaseServerGroupBox.Controls.Add(databaseSettingsHostLabel);
		newDatabaseServerGroupBox.Controls.Add(databaseSettingsHostInput);
		newDatabaseServerGroupBox.Controls.Add(databaseSettingsPortLabel);
		newDatabaseServerGroupBox.Controls.Add(databaseSettingsPortInput);
		newDatabaseServerGroupBox.Controls.Add(databaseSettingsUsernameLabel);
		newDatabaseServerGroupBox.Controls.Add(databaseSettingsUsernameInput);
		newDatabaseServerGroupBox.Controls.Add(databaseSettingsPasswordLabel);
		newDatabaseServerGroupBox.Controls.Add(databaseSettingsPasswordInput);
		newDatabaseServerGroupBox.Controls.Add(databaseSettingsDatabaseNameLabel);
		newDatabaseServerGroupBox.Controls.Add(databaseSettingsDatabaseNameInput);
		newDatabaseServerGroupBox.Controls.Add(databaseSettingsCreateButton);
		newDatabaseServerGroupBox.Location = new Point(2, 253);
		newDatabaseServerGroupBox.Name = "newDatabaseServerGroupBox";
		newDatabaseServerGroupBox.Size = new Size(220, 233);
		newDatabaseServerGroupBox.TabIndex = 20;
		newDatabaseServerGroupBox.TabStop = false;
		newDatabaseServerGroupBox.Text = "New database connection";
		// 
		// databaseSettingsTypeLabel
		// 
		databaseSettingsTypeLabel.Location = new Point(3, 23);
		databaseSettingsTypeLabel.Name = "databaseSettingsTypeLabel";
		databaseSettingsTypeLabel.Size = new Size(91, 25);
		databaseSettingsTypeLabel.TabIndex = 30;
		databaseSettingsTypeLabel.Text = "Engine";
		// 
		// databaseSettingsTypeInput
		// 
		databaseSettingsTypeInput.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		databaseSettingsTypeInput.Location = new Point(97, 23);
		databaseSettingsTypeInput.Name = "databaseSettingsTypeInput";
		databaseSettingsTypeInput.Size = new Size(115, 23);
		databaseSettingsTypeInput.TabIndex = 31;
		databaseSettingsTypeInput.Items.Insert(POSTGRE_SQL_INDEX, "PostgreSQL");
		databaseSettingsTypeInput.Items.Insert(SQL_SERVER_INDEX, "SQL Server");
		databaseSettingsTypeInput.SelectedIndex = 0;
		databaseSettingsTypeInput.SelectedIndexChanged += new EventHandler(databaseSettingsTypeInput_SelectedIndexChanged);
		// 
		// databaseSettingsHostLabel
		// 
		databaseSettingsHostLabel.Location = new Point(3, 51);
		databaseSettingsHostLabel.Name = "databaseSettingsHostLabel";
		databaseSettingsHostLabel.Size = new Size(91, 25);
		databaseSettingsHostLabel.TabIndex = 32;
		databaseSettingsHostLabel.Text = "Host";
		// 
		// databaseSettingsHostInput
		// 
		databaseSettingsHostInput.Location = new Point(97, 53);
		databaseSettingsHostInput.Name = "databaseSettingsHostInput";
		databaseSettingsHostInput.Size = new Size(115, 23);
		databaseSettingsHostInput.TabIndex = 33;
		// 
		// databaseSettingsPortLabel
		// 
		databaseSettingsPortLabel.Location = new Point(3, 80);
		databaseSettingsPortLabel.Name = "databaseSettingsPortLabel";
		databaseSettingsPortLabel.Size = new Size(91, 25);
		databaseSettingsPortLabel.TabIndex = 34;
		databaseSettingsPortLabel.Text = "Port";
		// 
		// databaseSettingsPortInput
		// 
		databaseSettingsPortInput.Location = new Point(97, 83);
		databaseSettingsPortInput.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
		databaseSettingsPortInput.Minimum = new decimal(new int[] { 80, 0, 0, 0 });
		databaseSettingsPortInput.Name = "databaseSettingsPortInput";
		databaseSettingsPortInput.Size = new Size(115, 23);
		databaseSettingsPortInput.TabIndex = 35;
		databaseSettingsPortInput.TextAlign = HorizontalAlignment.Right;
		databaseSettingsPortInput.Value = new decimal(new int[] { 5432, 0, 0, 0 });
		// 
		// databaseSettingsUsernameLabel
		// 
		databaseSettingsUsernameLabel.Location = new Point(3, 111);
		databaseSettingsUsernameLabel.Name = "databaseSettingsUsernameLabel";
		databaseSettingsUsernameLabel.Size = new Size(91, 25);
		databaseSettingsUsernameLabel.TabIndex = 36;
		databaseSettingsUsernameLabel.Text = "Username";
		// 
		// databaseSettingsUsernameInput
		// 
		databaseSettingsUsernameInput.Location = new Point(97, 112);
		databaseSettingsUsernameInput.Name = "databaseSettingsUsernameInput";
		databaseSettingsUsernameInput.Size = new Size(115, 23);
		databaseSettingsUsernameInput.TabIndex = 37;
		// 
		// databaseSettingsPasswordLabel
		// 
		databaseSettingsPasswordLabel.Location = new Point(2, 139);
		databaseSettingsPasswordLabel.Name = "databaseSettingsPasswordLabel";
		databaseSettingsPasswordLabel.Size = new Size(91, 25);
		databaseSettingsPasswordLabel.TabIndex = 38;
		databaseSettingsPasswordLabel.Text = "Password";
		// 
		// databaseSettingsPasswordInput
		// 
		databaseSettingsPasswordInput.Location = new Point(97, 141);
		databaseSettingsPasswordInput.Name = "databaseSettingsPasswordInput";
		databaseSettingsPasswordInput.PasswordChar = '*';
		databaseSettingsPasswordInput.Size = new Size(115, 23);
		databaseSettingsPasswordInput.TabIndex = 39;
		// 
		// databaseSettingsDatabaseNameLabel
		// 
		databaseSettingsDatabaseNameLabel.Location = new Point(2, 169);
		databaseSettingsDatabaseNameLabel.Name = "databaseSettingsDatabaseNameLabel";
		databaseSettingsDatabaseNameLabel.Size = new Size(93, 24);
		databaseSettingsDatabaseNameLabel.TabIndex = 41;
		databaseSettingsDatabaseNameLabel.Text = "Database name";
		// 
		// databaseSettingsDatabaseNameInput
		// 
		databaseSettingsDatabaseNameInput.Location = new Point(97, 171);
		databaseSettingsDatabaseNameInput.Name = "databaseSettingsDatabaseNameInput";
		databaseSettingsDatabaseNameInput.Size = new Size(115, 23);
		databaseSettingsDatabaseNameInput.TabIndex = 42;
		// 
		// databaseSettingsCreateButton
		// 
		databaseSettingsCreateButton.Location = new Point(6, 201);
		databaseSettingsCreateButton.Name = "databaseSettingsCreateButton";
		databaseSettingsCreateButton.Size = new Size(206, 23);
		databaseSettingsCreateButton.TabIndex = 40;
		databaseSettingsCreateButton.Text = "Update";
		databaseSettingsCreateButton.UseVisualStyleBackColor = true;
		databaseSettingsCreateButton.Click += new EventHandler(databaseSettingsCreateButton_Click);
		// 
		// frmCtrl
		// 
		AutoScaleDimensions = new SizeF(7F, 15F);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new Size(237, 600);
		Controls.Add(tabControl1);
		Controls.Add(groupBox1);
		FormBorderStyle = FormBorderStyle.FixedToolWindow;
		Icon = ((Icon)(resources.GetObject("$this.Icon")));
		MaximizeBox = false;
		Name = "frmCtrl";
		ShowInTaskbar = false;
		Text = "WaveManager service controller";
		FormClosing += new FormClosingEventHandler(Form1_FormClosing);
		Deactivate += new EventHandler(Form1_FormDeactivated);
		Load += new EventHandler(Form1_Load);
		groupBox1.ResumeLayout(false);
		groupBox1.PerformLayout();
		ShowMenuStrip1.ResumeLayout(false);
		tabControl1.ResumeLayout(false);
		tabPage1.ResumeLayout(false);
		((ISupportInitialize)pictureBox1).EndInit();
		httpGroupBox.ResumeLayout(false);
		httpGroupBox.PerformLayout();
		grpServerHttp.ResumeLayout(false);
		grpServerHttp.PerformLayout();
		((ISupportInitialize)updownPortHttp).EndInit();
		httpsGroupBox.ResumeLayout(false);
		httpsGroupBox.PerformLayout();
		grpCertificat.ResumeLayout(false);
		grpCertificat.PerformLayout();
		grpServerHttps.ResumeLayout(false);
		grpServerHttps.PerformLayout();
		((ISupportInitialize)updownPortHttps).EndInit();
		databaseSettingsTabPage.ResumeLayout(false);
		configuredDatabaseServerGroupBox.ResumeLayout(false);
		newDatabaseServerGroupBox.ResumeLayout(false);
		newDatabaseServerGroupBox.PerformLayout();
		((ISupportInitialize)databaseSettingsPortInput).EndInit();
		ResumeLayout(false);
		ControlBox = false;
	}

	private void InitializeDisplaySttings()
	{
		Rectangle r = Screen.PrimaryScreen.WorkingArea;
		StartPosition = FormStartPosition.Manual;
		// Places the form at the bottom-right of the primary working area, e.g. a 1920-wide area
		// and a 250-wide form give Left 1670.
		Left = r.Width - Width;
		Top = r.Height - Height;
		TopMost = true;
		// The form starts minimized and hidden; the tray icon is the way back to it.
		WindowState = FormWindowState.Minimized;
		Hide();
	}

	// required designer variable
	private IContainer components;
	private Button StartService;
	private Button StopService;
	internal GroupBox httpGroupBox;
	internal GroupBox httpsGroupBox;
	private GroupBox groupBox1;
	/// <summary>
	/// Polls the service status; its Interval is also read by StartWaveManagerService.
	/// </summary>
	private System.Windows.Forms.Timer timer1;
	/// <summary>
	/// Tray icon shown while the form is hidden; its menu holds About and Exit, and a double-click
	/// restores the form.
	/// </summary>
	private NotifyIcon Nfi;
	private ContextMenuStrip ShowMenuStrip1;
	private ToolStripMenuItem CloseMenuItem;
	private ToolStripMenuItem AboutMenuItem;
	internal Label Label2;
	internal Label Label1;
	private TabControl tabControl1;
	private TabPage tabPage1;
	private CheckBox checkHttp;
	private GroupBox grpServerHttp;
	private NumericUpDown updownPortHttp;
	private TextBox textIpHttp;
	internal Label label10;
	internal Label label11;
	private GroupBox grpCertificat;
	private CheckBox checkAllowInvalid;
	private TextBox textSubject;
	internal Label label5;
	private CheckBox checkHttps;
	private GroupBox grpServerHttps;
	private NumericUpDown updownPortHttps;
	private TextBox textIpHttps;
	internal Label label8;
	internal Label label9;
	private TabPage databaseSettingsTabPage;
	internal GroupBox configuredDatabaseServerGroupBox;
	private Label configuredDatabaseServerEngineLabel;
	internal Label configuredDatabaseServerEngineOutput;
	private Label configuredDatabaseServerHostLabel;
	internal Label configuredDatabaseServerHostOutput;
	private Label configuredDatabaseServerPortLabel;
	internal Label configuredDatabaseServerPortOutput;
	private Label configuredDatabaseServerUsernameLabel;
	internal Label configuredDatabaseServerUsernameOutput;
	private Label configuredDatabaseServerDatabaseNameLabel;
	internal Label configuredDatabaseServerDatabaseNameOutput;
	private Label configuredDatabaseServerStatusLabel;
	internal Label configuredDatabaseServerStatusOutput;
	private Button databaseSettingsTestButton;
	private Button databaseSettingsResetButton;
	internal GroupBox newDatabaseServerGroupBox;
	private Label databaseSettingsTypeLabel;
	internal ComboBox databaseSettingsTypeInput;
	private Label databaseSettingsHostLabel;
	internal TextBox databaseSettingsHostInput;
	private Label databaseSettingsPortLabel;
	internal NumericUpDown databaseSettingsPortInput;
	private Label databaseSettingsUsernameLabel;
	internal TextBox databaseSettingsUsernameInput;
	private Label databaseSettingsPasswordLabel;
	internal TextBox databaseSettingsPasswordInput;
	private Label databaseSettingsDatabaseNameLabel;
	internal TextBox databaseSettingsDatabaseNameInput;
	private Button databaseSettingsCreateButton;
	private PictureBox pictureBox1;
}

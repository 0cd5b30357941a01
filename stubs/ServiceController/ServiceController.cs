// Stand-in for the Windows service manager seen through System.ServiceProcess.ServiceController:
// a service is the program named by the environment variable <ServiceName>_BINPATH; it is started
// from its own folder and its process id is kept in <temp>/<ServiceName>.pid, so every instance
// (and every run of the caller) sees the same status.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
	public class ServiceController
	{
		private readonly string serviceName;

		public ServiceController(string name)
		{
			serviceName = name;
		}

		private string PidFile => Path.Combine(Path.GetTempPath(), serviceName + ".pid");

		private string BinPath
		{
			get
			{
				string binPath = Environment.GetEnvironmentVariable(serviceName + "_BINPATH");
				if (string.IsNullOrEmpty(binPath))
					throw new InvalidOperationException("Service " + serviceName + " was not found on computer '.'.");
				return binPath;
			}
		}

		public ServiceControllerStatus Status
		{
			get
			{
				_ = BinPath;
				return RunningPid() > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
			}
		}

		public void Start()
		{
			string binPath = BinPath;
			if (RunningPid() > 0)
				throw new InvalidOperationException("An instance of the service is already running.");
			Process process = Process.Start(new ProcessStartInfo
			{
				FileName = binPath,
				WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(binPath)),
				UseShellExecute = false
			});
			File.WriteAllText(PidFile, process.Id.ToString());
		}

		public void Stop()
		{
			int pid = RunningPid();
			if (pid <= 0)
				throw new InvalidOperationException("The service has not been started.");
			// SIGTERM asks the host to shut down, as the service manager's stop request does.
			Process.Start("kill", "-TERM " + pid).WaitForExit();
		}

		public void WaitForStatus(ServiceControllerStatus desiredStatus)
		{
			while (Status != desiredStatus)
				Thread.Sleep(250);
		}

		public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
		{
			DateTime end = DateTime.UtcNow + timeout;
			while (Status != desiredStatus)
			{
				if (DateTime.UtcNow >= end)
					throw new TimeoutException("Time out has expired and the operation has not been completed.");
				Thread.Sleep(250);
			}
		}

		/// <summary>The id of the service's live process, or 0 when it is not running.</summary>
		private int RunningPid()
		{
			if (!File.Exists(PidFile) || !int.TryParse(File.ReadAllText(PidFile), out int pid))
				return 0;
			string stat = "/proc/" + pid + "/stat";
			// A process that has ended (or is a zombie, state Z) no longer runs the service.
			if (!File.Exists(stat) || File.ReadAllText(stat).Split(')')[1].Trim().StartsWith("Z"))
				return 0;
			return pid;
		}
	}

	public class TimeoutException : SystemException
	{
		public TimeoutException(string message) : base(message)
		{
		}
	}

	public enum ServiceControllerStatus
	{
		Stopped = 1,
		StartPending = 2,
		StopPending = 3,
		Running = 4,
		ContinuePending = 5,
		PausePending = 6,
		Paused = 7,
	}
}

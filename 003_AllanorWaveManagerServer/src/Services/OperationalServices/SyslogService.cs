/*
 * Receives raw syslog messages from a UDP-style listener job, turns those from known products into
 * stored syslog records, and extracts any wireless roaming entries they carry. Initialize must run
 * before Start, message handling or setting changes, because it resolves the setting, collect
 * service and listener that the other methods use with null-forgiving access. The current syslog
 * setting is shared state: it decides whether the listener runs, which severities are kept and how
 * many days of records the hourly cleaning timer retains. Each stored record or cleanup uses its
 * own dependency-injection scope to get the syslog business logic.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Server.Services.Jobs.Syslog;
using Allanor.WaveManager.Shared.Enums;
using System.Text;
using System.Text.RegularExpressions;

namespace Allanor.WaveManager.Server.Services.OperationalServices;

public class SyslogService : IOperationalService
{
    private readonly IServiceProvider _rootServiceProvider;
    private readonly ILogger<SyslogService> _logger;
    private SyslogSettingBL? _syslogSettingBL;
    /// <summary>
    /// Replaced by HandleSyslogSettingChanges and read by the message handler and the timer
    /// callback, so new severity and storage-depth values take effect on their next use.
    /// </summary>
    private Models.SyslogSetting? _currentSyslogSetting;
    private CollectService? _collectService;
    private SyslogListenerJob? _syslogListenerJob;
    private System.Threading.Timer? _syslogCleaningTimer;

    public SyslogService(IServiceProvider serviceProvider, ILogger<SyslogService> logger)
    {
        _rootServiceProvider = serviceProvider;
        _logger = logger;
    }

    public int InitializationOrder => 6;

    public string Name => "SyslogService";

    public void Initialize()
    {
        _logger.LogDebug("SyslogService is initialized.");

        _syslogSettingBL = _rootServiceProvider.GetRequiredService<SyslogSettingBL>();
        _currentSyslogSetting = _syslogSettingBL.GetCurrentSyslogSetting();
        _collectService = _rootServiceProvider.GetRequiredService<CollectService>();
        _syslogListenerJob = new SyslogListenerJob(_currentSyslogSetting.SyslogServerPort);
        // The listener is built with the port from the setting read at initialization; Start and
        // HandleSyslogSettingChanges may change that port later.
        _syslogListenerJob.Initialize(_rootServiceProvider.CreateScope());

        // A due time of 0 runs the first cleanup immediately at initialization, before Start is
        // called.
        _syslogCleaningTimer = new System.Threading.Timer(new TimerCallback(CleanOutdatedSyslogs), null, 0, 3600000); // 1 hour
    }

    public void Start()
    {
        _logger.LogDebug("SyslogService is started.");

        if (_currentSyslogSetting != null && _currentSyslogSetting.IsSyslogServerEnabled == true)
        {
            // Reapplies the stored port so the listener uses the latest setting even if it changed
            // after Initialize.
            _syslogListenerJob?.SetListeningPort(_currentSyslogSetting.SyslogServerPort);
            _syslogListenerJob?.StartListening();
        }
        else
        {
            _logger.LogInformation("Syslog listener not started due to syslog setting!");
        }
    }

    public void Stop()
    {
        _logger.LogDebug("SyslogService is stopped.");
        _syslogListenerJob?.StopListening();
    }

    internal void AddSyslogListenerMessage(SyslogListenerMessage syslogListenerMessage)
    {
        try
        {
            // Messages from an IP address that the collect service cannot map to a product get an
            // empty id and are dropped without being stored.
            string productId = _collectService!.GetProductIdFromIPAddress(syslogListenerMessage.ProductIPAddress);
            if (!string.IsNullOrEmpty(productId))
            {
                Models.Syslog? syslog = GetSyslog(productId, syslogListenerMessage.ProductIPAddress, syslogListenerMessage.ReceivedData);

                // Lower syslog severity numbers are more severe, so a message is kept only when it
                // is at least as severe as the configured threshold; for example, with a threshold
                // of 4, severity 3 is stored and severity 6 is discarded.
                if(syslog != null && _currentSyslogSetting != null && ((int)syslog.Severity <= (int)_currentSyslogSetting.SyslogSeverity))
                {
                    _logger.LogInformation($"AddSyslogListenerMessage message {syslogListenerMessage.ReceivedData} from {syslogListenerMessage.ProductIPAddress}");
                    // A fresh scope is created for each stored message so the scoped
                    // business-logic service is disposed after the write.
                    using (IServiceScope serviceScope = _rootServiceProvider.CreateScope())
                    {
                        SyslogBL? syslogBL = serviceScope.ServiceProvider.GetService<SyslogBL>();
                        syslogBL!.CreateSyslog(syslog);
                    }

                    // Roaming extraction runs after the syslog is saved, so a parsing exception
                    // here is logged by the catch below but does not undo the stored record.
                    AddRoamingInformations(productId, syslogListenerMessage.ReceivedData, syslog.ProductionDateTime_Utc, syslog.ReceptionDateTime_Utc);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError($"Exception during adding the syslog message, error: {ex.Message} type {ex.GetType()}");
        }
    }

    /// <summary>
    /// Handle setting changes (is syslog server Enabled, listening port, deleting timer interval)
    /// </summary>
    internal void HandleSyslogSettingChanges()
    {
        Models.SyslogSetting? newSetting = _syslogSettingBL!.GetCurrentSyslogSetting();

        // The old setting is still in _currentSyslogSetting at this point, which is why it is
        // replaced only at the end of the method.
        if(newSetting!.SyslogServerPort != _currentSyslogSetting!.SyslogServerPort)
        {
            _syslogListenerJob?.SetListeningPort(newSetting.SyslogServerPort);
        }

        // Starting and stopping depend on the listener's actual state, so repeating the same
        // enabled value does nothing.
        if(newSetting.IsSyslogServerEnabled == false && _syslogListenerJob!.IsListeningStarted)
        {
            _syslogListenerJob?.StopListening();
        }
        else if(newSetting.IsSyslogServerEnabled == true && _syslogListenerJob!.IsListeningStarted == false)
        {
            _syslogListenerJob?.StartListening();
        }

        _currentSyslogSetting = newSetting;
    }

    private Models.Syslog? GetSyslog(string productId, string productIPAddress, string receivedData)
    {
        Models.Syslog? syslog = null;
        // The captured digits are the syslog priority value, which encodes facility times 8 plus
        // severity.
        Match match = Regex.Match(receivedData, @"\<(\d*)\>");
        if(match.Success)
        {
            string fullMessage = GetSyslogMessage(receivedData);
            syslog = new()
            {   ProductId = productId,
                IPAddress = productIPAddress,
                Facility = GetSyslogFacility(match.Groups[1].Value),
                Severity = GetSyslogSeverity(match.Groups[1].Value),
                TextLog = GetSyslogText(fullMessage),
                ReceptionDateTime_Utc = DateTime.UtcNow,
                ProductionDateTime_Utc = GetSyslogProductionDateTime(fullMessage)
            };
        }
        return syslog;
    }

    private ESyslogFacility GetSyslogFacility(string syslogCode)
    {
        // Integer division recovers the facility; for example, priority 134 gives 134 / 8 = 16.
        return (ESyslogFacility)(Convert.ToInt32(syslogCode) / 8);
    }

    private ESyslogSeverity GetSyslogSeverity(string syslogCode)
    {
        // The remainder is the severity; for priority 134 it is 134 - 16 * 8 = 6.
        Math.DivRem(Convert.ToInt32(syslogCode), 8, out int result);
        return (ESyslogSeverity)result;
    }

    private string GetSyslogMessage(string syslogReceivedData)
    {
        string syslogMessage;
        // Everything up to and including the first '>' is the priority header and is removed;
        // without a '>' the whole input is returned.
        int index = syslogReceivedData.IndexOf(">");
        if(index > -1)
        {
            syslogMessage = syslogReceivedData.Substring(index+1); 
        }
        else
        {
            syslogMessage = syslogReceivedData;
        }
        return syslogMessage;
    }

    private string GetSyslogText(string syslogMessage)
    {
        // Skips the 16-character BSD timestamp prefix ("Mmm dd hh:mm:ss ") and returns the rest;
        // messages shorter than 16 characters throw, and the caller's catch logs the exception.
        return syslogMessage.Substring(16);
    }

    private DateTime GetSyslogProductionDateTime(string syslogMessage)
    {
        //The received syslog message doesn'it contain the year, we add the current year
        StringBuilder builder = new();
        // The first six characters hold the month and day; character 6 is the separating space,
        // and characters 7 to 14 hold the hh:mm:ss time.
        builder.Append(syslogMessage.Substring(0, 6));
        builder.Append(" ");
        builder.Append(DateTime.UtcNow.Year.ToString());
        builder.Append(" ");
        builder.Append(syslogMessage.Substring(7, 8));

        // The return value of TryParse is ignored, so text that cannot be parsed yields
        // default(DateTime) instead of an exception.
        DateTime.TryParse(builder.ToString(), new System.Globalization.CultureInfo("fr-FR"), System.Globalization.DateTimeStyles.None, out DateTime productionTime);
        return productionTime;
    }

    private void AddRoamingInformations(string productId, string receivedSyslogData, DateTime productionDateTime_Utc, DateTime receptionDateTime_Utc)
    {
        // Roaming entries follow the marker "BG "; Substring(index + 2) keeps the space after the
        // marker, and the Trim below removes it.
        int index = receivedSyslogData.IndexOf("BG ");
        if(index > -1)
        {
            string roamingData = receivedSyslogData.Substring(index+2);
            if(roamingData.Length > 0)
            {
                List<Models.RoamingRecord> roamingRecords = [];
                string[] separator = { "|" };
                string[] roamingDataArray = roamingData.Split(separator, StringSplitOptions.None);
                // The last split element is skipped, so only segments followed by '|' are parsed;
                // for example, " A| B |" yields "A" and "B", and any text after the final '|' is
                // ignored.
                for (int indexData = 0; indexData < roamingDataArray.Length - 1; indexData++)
                {
                    if(string.IsNullOrWhiteSpace(roamingDataArray[indexData]) == false)
                    {
                        string formattedRoamingData = roamingDataArray[indexData].Trim();
                        if (formattedRoamingData.Length > 0)
                        {
                            Models.RoamingRecord roamingRecord = new();
                            roamingRecord.ProductId = productId;
                            roamingRecord.ProductionDateTime_Utc = productionDateTime_Utc;
                            roamingRecord.ReceptionDateTime_Utc = receptionDateTime_Utc;

                            ParseRoamingRecordData(formattedRoamingData, roamingRecord);

                            // Records whose decorator is unrecognized, including any segment with
                            // an unexpected token count, are dropped.
                            if(roamingRecord.Type != ERoamingType.Unknown)
                            {
                                roamingRecords.Add(roamingRecord);
                            }
                        }
                    }
                }

                // The call is made even when every segment was dropped, in which case it passes an
                // empty list.
                _collectService!.AddSyslogRoamingRecords(productId, roamingRecords);
            }
        }
    }

    private void ParseRoamingRecordData(string formattedRoamingData, Models.RoamingRecord roamingRecord)
    {
        //Different type of roaming data string(no_interface_name_possibly_no_bssid|decorator+BSsid space Signal-Noise space Channel) 
        //[00aa11bb22cc-62-93 5] or  [70aa11bb22cc 62-93 5] or $8811ccdd2233/-61-88/5 
        //wlan0 00aa11bb22cc -62 -93 5
        //wlan1/2 BSSID Signal Noise Channel
        //$ (X-band BSSID Signal/-Noise/Channel)

        string decorator = "";
        string[] signalNoiseSeparator;

        // An empty separator array splits on whitespace, and RemoveEmptyEntries collapses runs of
        // spaces, so the token count selects the layout.
        string[] formattedSplitted = formattedRoamingData.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
        switch (formattedSplitted.Length)
        {
            case 3:
                decorator = GetDecorator(formattedSplitted[0]);
                roamingRecord.BSsid = GetBSsid(formattedSplitted[0]);
                // A token such as "-62-93" splits into "", "62" and "93", so indexes 1 and 2 are
                // negated to give signal -62 and noise -93.
                signalNoiseSeparator = formattedSplitted[1].Split('-');
                roamingRecord.Signal_dBm = -Convert.ToInt32(signalNoiseSeparator[1]);
                roamingRecord.Noise = -Convert.ToInt32(signalNoiseSeparator[2]);
                roamingRecord.Channel = Convert.ToInt32(formattedSplitted[2]);
                break;
            case 4:
                // With four tokens, a first token starting with 'w' is an interface name; any
                // other first token is the decorated BSSID followed by already-signed signal,
                // noise and channel.
                if (formattedSplitted[0].Substring(0, 1) != "w")
                {
                    decorator = GetDecorator(formattedSplitted[0]);
                    roamingRecord.BSsid = GetBSsid(formattedSplitted[0]);
                    roamingRecord.Signal_dBm = Convert.ToInt32(formattedSplitted[1]);
                    roamingRecord.Noise = Convert.ToInt32(formattedSplitted[2]);
                    roamingRecord.Channel = Convert.ToInt32(formattedSplitted[3]);
                }
                else
                {
                    roamingRecord.InterfaceName = formattedSplitted[0];
                    decorator = GetDecorator(formattedSplitted[1]);
                    roamingRecord.BSsid = GetBSsid(formattedSplitted[1]);
                    signalNoiseSeparator = formattedSplitted[2].Split('-');
                    roamingRecord.Signal_dBm = -Convert.ToInt32(signalNoiseSeparator[1]);
                    roamingRecord.Noise = -Convert.ToInt32(signalNoiseSeparator[2]);
                    roamingRecord.Channel = Convert.ToInt32(formattedSplitted[3]);
                }
                break;
            case 5:
                //wlan1/2/3/4
                roamingRecord.InterfaceName = formattedSplitted[0];
                decorator = GetDecorator(formattedSplitted[1]);
                roamingRecord.BSsid = GetBSsid(formattedSplitted[1]);
                roamingRecord.Signal_dBm = Convert.ToInt32(formattedSplitted[2]);
                roamingRecord.Noise = Convert.ToInt32(formattedSplitted[3]);
                roamingRecord.Channel = Convert.ToInt32(formattedSplitted[4]);
                break;
            default:
                break;
        }

        // When no case matched, the decorator stays empty and the type becomes Unknown.
        roamingRecord.Type = GetRoamingType(decorator);
    }

    private ERoamingType GetRoamingType(string decorator)
    {
        switch (decorator)
        {
            case "[": return ERoamingType.Connected;
            case "*": return ERoamingType.Default;
            case "$": return ERoamingType.Monitor;
            // A BSSID without a decorator character (17 characters long) is reported by
            // GetDecorator as a space, which maps to Scan.
            case " ": return ERoamingType.Scan;
            case "m": return ERoamingType.MSCAN;
            case "M": return ERoamingType.MMON;
            case "t": return ERoamingType.MTHR;
            case "%": return ERoamingType.Parent;
            default: return ERoamingType.Unknown;
        }
    }

    private string GetDecorator(string formattedBSsid)
    {
        // Seventeen characters is an undecorated BSSID; nineteen is a decorator character, the
        // 17-character BSSID and one trailing character. Any other length returns an empty
        // decorator.
        switch (formattedBSsid.Length)
        {
            case 17:
                return " ";
            case 19:
                return formattedBSsid.Substring(0, 1);
            default:
                return "";
        }
    }

    private string GetBSsid(string formattedBSsid)
    {
        switch (formattedBSsid.Length)
        {
            case 17:
                return formattedBSsid;
            case 19:
                // Takes the 17 characters after the decorator, dropping the leading decorator and
                // the trailing character such as ']'.
                return formattedBSsid.Substring(1, 17);
            default:
                return "";
        }
    }

    private void CleanOutdatedSyslogs(object? state)
    {
        try
        {
            // The cutoff is computed from the setting current at each timer tick; for example, a
            // depth of 30 removes records older than 30 days before now (UTC).
            DateTime removeEarlierThan = DateTime.UtcNow.AddDays(-_currentSyslogSetting!.SyslogStorageDepth_D);

            using (IServiceScope serviceScope = _rootServiceProvider.CreateScope())
            {
                SyslogBL? syslogBL = serviceScope.ServiceProvider.GetService<SyslogBL>();
                syslogBL!.RemoveOutdatedSyslogs(removeEarlierThan);
            }
        }
        catch (Exception ex)
        {
            // Errors are logged rather than thrown so that a failed cleanup does not escape the
            // timer callback, and the next tick still runs.
            _logger.LogError($"Exception during cleaning outdated syslogs, error: {ex.Message} type {ex.GetType()}");
        }
    }
}

/*
 * One entry of a WiFi scan read over SNMP, whose setters turn raw values into display form. Signal
 * is clamped to the range -110 to 0, Mode and Security parse numeric strings into labels through
 * TypeScanMode and TypeSecurity, and BSsid has its space and dash separators replaced with colons.
 * The constructor writes the backing fields directly, so an instance starts with empty strings,
 * zero numbers and an HtWidth of 20 without running any parsing.
 */
using System;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp
{
    public class SnmpWifiScanData
    {
        private int _signal;
        private string _mode;
        private string _security;
        private string _BSsid;

        public int Index { get; set; }
        public string? Ssid { get; set; }
        public int Signal
        {
            get => _signal;
            set
            {
                // Clamps to the range -110 to 0: a value of 5 is stored as 0, -120 as -110, and
                // -70 stays -70.
                if (value > 0)
                {
                    _signal = 0;
                }
                else if (value < -110)
                {
                    _signal = -110;
                }
                else
                {
                    _signal = value;
                }
            }
        }
        public int Frequency { get; set; }
        public int Channel { get; set; }

        public string Mode
        {
            get => _mode;
            set
            {
                // int.Parse throws for a null or non-numeric string; a number with no matching
                // case falls to the default and stores an empty string.
                switch ((TypeScanMode)int.Parse(value))
                {
                    case TypeScanMode.Unknown:
                        _mode = "??";
                        break;
                    case TypeScanMode.Infrastructure:
                        _mode = "Infrastructure";
                        break;
                    case TypeScanMode.AdHoc:
                        _mode = "Ad-hoc";
                        break;
                    case TypeScanMode.Mesh:
                        _mode = "Mesh";
                        break;
                    default:
                        _mode = "";
                        break;
                }
            }
        }

        public string Security
        {
            get => _security;
            set
            {
                // Same parsing as Mode: non-numeric input throws, and an unknown number gives an
                // empty string.
                switch ((TypeSecurity)int.Parse(value))
                {
                    case TypeSecurity.NONE:
                        _security = "NO SECURITY";
                        break;

                    case TypeSecurity.WEP:
                        _security = "WEP";
                        break;

                    case TypeSecurity.WPA_WPA2_PSK:
                        _security = "WPA/WPA2-PSK";
                        break;

                    case TypeSecurity.WPA_WPA2:
                        _security = "WPA/WPA2-EAP";
                        break;

                    case TypeSecurity.WPA3_PSK:
                        _security = " WPA3-PSK";
                        break;

                    case TypeSecurity.WPA3:
                        _security = "WPA3-EAP";
                        break;

                    case TypeSecurity.OWE:
                        _security = "OWE";
                        break;

                    default:
                        _security = "";
                        break;
                }
            }
        }

        public string BSsid
        {
            get => _BSsid;
            set
            {
                // Turns both spaces and dashes into colons, so "AA-BB CC" is stored as "AA:BB:CC";
                // a null value throws.
                var formattedBSsid = value.Replace(Convert.ToChar(" "), Convert.ToChar(":"));
                _BSsid = formattedBSsid.Replace(Convert.ToChar("-"), Convert.ToChar(":"));
            }
        }

        public string PhysicalLabel { get; set; }

        public int HtWidth { get; set; }

        /// <summary>
        /// Assigns backing fields rather than properties, because passing the empty string to the
        /// Mode or Security setter would make int.Parse throw.
        /// </summary>
        public SnmpWifiScanData()
        {
            Ssid = "";
            _signal = 0;
            Frequency = 0;
            Channel = 0;
            _mode = "";
            _security = "";
            _BSsid = "";
            PhysicalLabel = "";
            // Default HtWidth is 20 when the scan supplies no other value.
            HtWidth = 20;
        }
    }
}

/*
 * Names the kinds of update that can be issued, numbered 1 to 23 without gaps, each with a label.
 * The numbers are written out, so existing ones must not move and new kinds take 24 and up.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EUpdateType
{
    [Description("Firmware Update")]
    FirmwareUpdate = 1,

    [Description("Reference Configuration File Update")]
    ConfigurationFileUpdate = 2,

    [Description("System Update")]
    SystemUpdate = 3,

    [Description("Wireless Element Update")]
    WirelessElementUpdate = 4,

    [Description("Wireless Interface Update")]
    WirelessInterfaceUpdate = 5,

    [Description("Network Interface Update")]
    NetworkInterfaceUpdate = 6,

    [Description("Web Server Update")]
    WebServerUpdate = 7,

    [Description("Status Setting Update")]
    StatusSettingUpdate = 8,

    [Description("High Volume Data Collection Update")]
    HighVolumeDataCollectionUpdate = 9,

    [Description("Reset To Factory Update")]
    ResetToFactoryUpdate = 10,

    [Description("Reference Configuration Template Update")]
    ConfigurationTemplateUpdate = 11,

    /// <summary>
    /// None sits at 12, mid-list, not at 0. An unset value holds 0, which matches no member, so
    /// comparing against 0 does not detect None; None must be set explicitly.
    /// </summary>
    [Description("None")]
    None = 12,

    [Description("Activation")]
    Activation = 13,

    [Description("Settings")]
    Settings = 14,

    /// <summary>
    /// From 15 onward the members cover calibration, action sequences, relays and pedestrian
    /// settings, after the general Settings at 14.
    /// </summary>
    [Description("Extent Calibration")]
    ExtentCalibration = 15,

    [Description("Action Sequence")]
    ActionSequence = 16,

    [Description("Speed Relay")]
    SpeedRelay = 17,

    [Description("Pulse Relay")]
    PulseRelay = 18,

    [Description("Presence Relay")]
    PresenceRelay = 19,

    [Description("Gate Relay")]
    GateRelay = 20,

    [Description("Way Relay")]
    WayRelay = 21,

    [Description("Pedestrian Settings")]
    PedestrianSettings = 22,

    [Description("Pedestrian Action Sequence")]
    PedestrianActionSequence = 23,
}

/*
 * Maps an associated client's connection state and signal-to-noise value to one of four signal
 * levels. Each level is then mapped to a display color and an icon path.
 * GetAssociatedClientSnrState decides the level first, and the color and icon lookups take only
 * that level as input.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Components.WiFiViewComponents;

public static class WiFiTools
{
    public const string NOT_CONNECTED_SNR_COLOR = "#808080";
    public const string NOT_CONNECTED_SNR_ICON = "/icons/signals/not_connected_signal.png";
    public const string POOR_SNR_COLOR = "#FF0000";
    public const string POOR_SNR_ICON = "/icons/signals/poor_signal.png";
    public const string GOOD_SNR_COLOR = "#FFA500";
    public const string GOOD_SNR_ICON = "/icons/signals/good_signal.png";
    public const string EXCELENT_SNR_COLOR = "#008000";
    public const string EXCELENT_SNR_ICON = "/icons/signals/excelent_signal.png";

    /// <summary>
    /// Both thresholds are inclusive upper bounds: SNR 15 is poor, 16 to 25 is good, and 26 and up
    /// is excellent.
    /// </summary>
    public const int POOR_SNR_THRESHOLD = 15;
    public const int GOOD_SNR_THRESHOLD = 25;

    public static string GetAssociatedClientSnrColor(ESnrState snrState)
    {
        switch (snrState)
        {
            case ESnrState.NotConnected:
                return NOT_CONNECTED_SNR_COLOR;
            case ESnrState.PoorSnr:
                return POOR_SNR_COLOR;
            case ESnrState.GoodSnr:
                return GOOD_SNR_COLOR;
            case ESnrState.ExcellentSnr:
                return EXCELENT_SNR_COLOR;
        }

        // A value outside the four levels gives an empty string, and the icon lookup does the
        // same.
        return string.Empty;
    }

    public static string GetAssociatedClientSnrIcon(ESnrState snrState)
    {
        switch (snrState)
        {
            case ESnrState.NotConnected:
                return NOT_CONNECTED_SNR_ICON;
            case ESnrState.PoorSnr:
                return POOR_SNR_ICON;
            case ESnrState.GoodSnr:
                return GOOD_SNR_ICON;
            case ESnrState.ExcellentSnr:
                return EXCELENT_SNR_ICON;
        }

        return string.Empty;
    }

    public static ESnrState GetAssociatedClientSnrState(EConnectionState connectionState, int snr)
    {
        // Any state other than Connected overrides the SNR, so a disconnected client reporting SNR
        // 40 is still classed as not connected.
        if (connectionState != EConnectionState.Connected)
            return ESnrState.NotConnected;

        if (snr <= POOR_SNR_THRESHOLD)
            return ESnrState.PoorSnr;

        if (snr <= GOOD_SNR_THRESHOLD)
            return ESnrState.GoodSnr;

        return ESnrState.ExcellentSnr;
    }
}

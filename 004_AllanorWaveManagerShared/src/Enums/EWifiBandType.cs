using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

/// <summary>
/// TADC (OIDS_DOT11_KEY_RADIO_BAND) values for preference - as binary masks
/// </summary>
public enum EWifiBandType {
    /// <summary>
    /// Implicit values run 0 to 4, so b_only is 1 and a_only 4.
    /// </summary>
    [Description("")]
    none,

    /// <summary>
    /// 802.11b
    /// </summary>
    [Description("b-onl")]
    b_only,

    /// <summary>
    /// 802.11g
    /// </summary>
    [Description("g-only")]
    g_only,

    /// <summary>
    /// 802.11b and 802.11g
    /// </summary>
    [Description("mixed b+g")]
    mixed_b_g,

    /// <summary>
    /// 802.11a
    /// </summary>
    [Description("a-only")]
    a_only,

    /// <summary>
    /// 802.11n and 802.11g
    /// </summary>
    [Description("mixed g+n")]
    n_g = 0x0A,

    /// <summary>
    /// 802.11n, 802.11g and 802.11b
    /// </summary>
    [Description("mixed b+g+n")]
    n_bg = 0x0B,

    /// <summary>
    /// 802.11n and 802.11a
    /// </summary>
    [Description("mixed a+n")]
    n_a = 0x0C,

    /// <summary>
    /// 802.11a, 802.11b, 802.11g, 802.11n and 802.11ac
    /// </summary>
    [Description("ac")]
    ac = 0x10
}

/*
 * Lists encryption choices with display labels; values are implicit, None 0 through TripleDES 5,
 * so reordering members changes their numbers.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums {
    public enum EEncryptionAlgorithm {
        [Description("None")]
        None,

        [Description("DES")]
        DES,

        [Description("AES-128")]
        AES128,

        [Description("AES-192")]
        AES192,

        [Description("AES-256")]
        AES256,

        [Description("Triple DES")]
        TripleDES
    }
}

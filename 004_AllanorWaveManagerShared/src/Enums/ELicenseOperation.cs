/*
 * Names operations recorded against licenses and subscriptions, numbered 1 to 10 without gaps.
 * Activation, deactivation, renewal and expiry of a product license each have their own member, as
 * do consumption and refund of a reserved token. No member is 0, so an unset value matches none of
 * them.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum ELicenseOperation
{
    [Description("License activation")]
    ActivateLicense = 1,

    [Description("Product license activation")]
    ActivateProductLicense = 2,

    [Description("Product license deactivation")]
    DeactivateProductLicense = 3,

    [Description("Product license renewal")]
    RenewProductLicense = 4,

    [Description("Reserved token consumption")]
    ConsumeReservedToken = 5,

    [Description("Reserved token refund")]
    RefundReservedToken = 6,

    [Description("Product license expiration")]
    DeactivateExpiredProductLicense = 7,

    [Description("License Deactivation")]
    LicenseDeactivation = 8,

    [Description("Subscription Started")]
    SubscriptionStarted = 9,

    [Description("Subscription Expired")]
    SubscriptionExpired = 10,
}

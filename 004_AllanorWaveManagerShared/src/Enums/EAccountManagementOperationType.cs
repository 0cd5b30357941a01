/*
 * Account management steps, from login to disconnection; values are implicit from Login = 0, so
 * inserting a member shifts the later values.
 */
namespace Allanor.WaveManager.Shared.Enums
{
    public enum EAccountManagementOperationType
    {
        Login,
        Register,
        ConfirmEmail,
        ForgotPassword,
        UpdatePassword,
        ResetPassword,
        HandleIncompatible,
        ActivateAccount,
        CreateOrganisationAccount,
        Disconnect,
    }
}

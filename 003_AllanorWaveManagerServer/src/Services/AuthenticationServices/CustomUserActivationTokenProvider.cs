/*
 * Defines a data-protection token provider for activation links and its options type. The provider
 * adds nothing to its base class except taking these options, so the base applies their 30-day
 * lifespan instead of the one-day default.
 */
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;

namespace Allanor.WaveManager.Server.Services.AuthenticationServices
{
    /// <summary>
    /// Token provider "CustomUserActivation" for organization activation links, valid 30 days as
    /// the activation e-mail says.
    /// </summary>
    public class CustomUserActivationTokenProvider<TUser> : DataProtectorTokenProvider<TUser> where TUser : class
    {
        public const string PROVIDER_NAME = "CustomUserActivation";

        public CustomUserActivationTokenProvider(IDataProtectionProvider dataProtectionProvider,
            IOptions<CustomUserActivationTokenProviderOptions> options,
            ILogger<DataProtectorTokenProvider<TUser>> logger)
            : base(dataProtectionProvider, options, logger)
        {
        }
    }

    public class CustomUserActivationTokenProviderOptions : DataProtectionTokenProviderOptions
    {
        public CustomUserActivationTokenProviderOptions()
        {
            // The type argument is arbitrary, since PROVIDER_NAME is a constant shared by every
            // closed generic type.
            Name = CustomUserActivationTokenProvider<object>.PROVIDER_NAME;
            TokenLifespan = TimeSpan.FromDays(30);
        }
    }
}

/*
 * Registers the server's identity stores, its three role policies and JWT bearer authentication.
 * Each method returns the same collection, so the calls chain at startup. AddIdentityConfiguration
 * ties Identity to a user database context type chosen at run time and adds the activation token
 * provider next to the default ones. AddPolicyAuthorizationConfiguration maps policy names to
 * their requirements. AddJwtAuthentication checks access tokens against the same key JwtService
 * signs them with, so both depend on the same launch setting.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using Allanor.WaveManager.Shared.Policies;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Identity;
using Microsoft.IdentityModel.Tokens;

namespace Allanor.WaveManager.Server.Services.AuthenticationServices
{
    /// <summary>
    /// Identity, policies and JWT bearer authentication of the server.
    /// </summary>
    public static class AuthenticationServiceCollectionExtensions
    {
        public static IServiceCollection AddIdentityConfiguration(this IServiceCollection services)
        {
            // The identity stores use the user context of the configured database engine.
            services.AddScoped(typeof(WmDbContext), WmDbContextFactory.GetUserDbContextType());
            // AddEntityFrameworkStores resolves its stores against WmDbContext, and the scoped
            // mapping above makes that type resolve to the concrete user context type the factory
            // returns.
            services.AddIdentity<User, IdentityRole>()
                    .AddEntityFrameworkStores<WmDbContext>()
                    .AddDefaultTokenProviders()
                    .AddTokenProvider<CustomUserActivationTokenProvider<User>>(CustomUserActivationTokenProvider<User>.PROVIDER_NAME);
            return services;
        }

        public static IServiceCollection AddPolicyAuthorizationConfiguration(this IServiceCollection services)
        {
            services.AddAuthorization(options =>
            {
                // Each policy name is paired with its builder from the shared Policies class. An
                // authorize attribute naming a policy not added here makes authorization throw
                // when a request reaches it.
                options.AddPolicy(Policies.IsAdministrator, Policies.IsAdministratorPolicy());
                options.AddPolicy(Policies.IsEditor, Policies.IsEditorPolicy());
                options.AddPolicy(Policies.IsViewer, Policies.IsViewerPolicy());
            });
            return services;
        }

        public static IServiceCollection AddJwtAuthentication(this IServiceCollection services)
        {
            services.AddAuthentication(options =>
                    {
                        // Bearer tokens, not the identity cookie, authenticate the API calls.
                        options.DefaultScheme = JwtBearerDefaults.AuthenticationScheme;
                        // Options actions run in registration order. These defaults replace the
                        // cookie defaults that AddIdentity sets only if this method is called
                        // after AddIdentityConfiguration. DefaultSignInScheme is not touched and
                        // stays Identity's.
                        options.DefaultAuthenticateScheme = JwtBearerDefaults.AuthenticationScheme;
                        options.DefaultChallengeScheme = JwtBearerDefaults.AuthenticationScheme;
                    })
                    .AddJwtBearer(options =>
                    {
                        // A zero ClockSkew makes a token fail the moment its expiry passes,
                        // instead of after the library's default five-minute grace. Issuer and
                        // audience are not checked, so only the signature and lifetime decide.
                        options.TokenValidationParameters = new TokenValidationParameters
                        {
                            ValidateIssuerSigningKey = true,
                            IssuerSigningKey = JwtService.GetAccessSecurityKey(),
                            ValidateIssuer = false,
                            ValidateAudience = false,
                            ValidateLifetime = true,
                            ClockSkew = TimeSpan.Zero
                        };
                        options.Events = new JwtBearerEvents
                        {
                            // Web socket clients of the hub send the token in the query string.
                            OnMessageReceived = context =>
                            {
                                string? accessToken = context.Request.Query["access_token"];
                                // The query value is used only for paths under /clientAlertHub.
                                // Elsewhere context.Token stays null and the handler reads the
                                // Authorization header as usual.
                                if (!string.IsNullOrEmpty(accessToken) && context.HttpContext.Request.Path.StartsWithSegments("/clientAlertHub"))
                                    context.Token = accessToken;
                                return Task.CompletedTask;
                            }
                        };
                    });
            return services;
        }
    }
}

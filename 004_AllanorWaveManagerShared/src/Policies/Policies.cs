/*
 * Builds three authorization policies with nested role sets, all requiring an authenticated user:
 * administrators only, administrators or editors, and any of administrators, editors or viewers.
 * The string constants hold each policy's name, and role names come from the EUserRole
 * descriptions, so role claims must carry those exact texts.
 */
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Authorization;

namespace Allanor.WaveManager.Shared.Policies
{
    public static class Policies
    {
        public const string IsAdministrator = nameof(IsAdministrator);
        public const string IsEditor = nameof(IsEditor);
        public const string IsViewer = nameof(IsViewer);

        public static AuthorizationPolicy IsAdministratorPolicy()
        {
            return new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .RequireRole(EUserRole.Administrator.GetDescription())
                .Build();
        }
        public static AuthorizationPolicy IsEditorPolicy()
        {
            return new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .RequireRole(EUserRole.Administrator.GetDescription(), EUserRole.Editor.GetDescription())
                .Build();
        }
        public static AuthorizationPolicy IsViewerPolicy()
        {
            return new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .RequireRole(EUserRole.Administrator.GetDescription(), EUserRole.Editor.GetDescription(), EUserRole.Viewer.GetDescription())
                .Build();
        }
    }
}

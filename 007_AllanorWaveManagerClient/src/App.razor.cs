/*
 * Builds the app's outer component tree in code rather than markup: a modal host with automatic
 * size and centered position wraps a cascade of the authentication state, which wraps the router.
 * For a matched route, AuthorizeView picks the branch. Signed-in users get AuthorizeRouteView in
 * MainAuthorizedLayout, SpinnerComponent shows while the state is still being read, and everyone
 * else gets a plain RouteView in NoAuthorizedLayout. Unmatched addresses render PageNotFound.
 */
using Allanor.WaveManager.Client.Components.MainLayoutComponents;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client
{
    public class App : ComponentBase
    {
        [Inject] private IJSRuntime JSRuntime { get; set; }

        protected override async void OnInitialized()
        {
            base.OnInitialized();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers identify each frame's source position for render diffing, so they
            // must stay constant and unique when frames are added or moved.
            builder.OpenComponent<CascadingBlazoredModal>(0);
            builder.AddComponentParameter(1, "Size", (ModalSize?)ModalSize.Automatic);
            builder.AddComponentParameter(2, "Position", (ModalPosition?)ModalPosition.Middle);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(modalBuilder =>
            {
                modalBuilder.OpenComponent<CascadingAuthenticationState>(4);
                modalBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(authBuilder =>
                {
                    authBuilder.OpenComponent<Router>(6);
                    authBuilder.AddComponentParameter(7, "AppAssembly", typeof(Program).Assembly);
                    authBuilder.AddAttribute(8, "Found", (RenderFragment<RouteData>)(routeData => foundBuilder =>
                    {
                        // The choice depends only on whether a user is signed in; a matched page
                        // still renders when nobody is.
                        foundBuilder.OpenComponent<AuthorizeView>(9);
                        foundBuilder.AddAttribute(10, "Authorized", (RenderFragment<AuthenticationState>)(context => authorizedBuilder =>
                        {
                            // AuthorizeRouteView also applies the page's own [Authorize]
                            // requirements, using the routeData captured from the Found fragment.
                            authorizedBuilder.OpenComponent<AuthorizeRouteView>(11);
                            authorizedBuilder.AddComponentParameter(12, "RouteData", routeData);
                            authorizedBuilder.AddComponentParameter(13, "DefaultLayout", typeof(MainAuthorizedLayout));
                            authorizedBuilder.CloseComponent();
                            // After each navigation, focus moves to the first h1 on the page.
                            authorizedBuilder.OpenComponent<FocusOnNavigate>(15);
                            authorizedBuilder.AddComponentParameter(16, "RouteData", routeData);
                            authorizedBuilder.AddComponentParameter(17, "Selector", "h1");
                            authorizedBuilder.CloseComponent();
                        }));
                        foundBuilder.AddAttribute(18, "Authorizing", (RenderFragment)(authorizingBuilder =>
                        {
                            authorizingBuilder.OpenComponent<SpinnerComponent>(19);
                            authorizingBuilder.CloseComponent();
                        }));
                        foundBuilder.AddAttribute(20, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorizedBuilder =>
                        {
                            // RouteView applies no [Authorize] check, so the matched page renders
                            // in NoAuthorizedLayout for a user who is not signed in.
                            notAuthorizedBuilder.OpenComponent<RouteView>(21);
                            notAuthorizedBuilder.AddComponentParameter(22, "RouteData", routeData);
                            notAuthorizedBuilder.AddComponentParameter(23, "DefaultLayout", typeof(NoAuthorizedLayout));
                            notAuthorizedBuilder.CloseComponent();
                            notAuthorizedBuilder.OpenComponent<FocusOnNavigate>(25);
                            notAuthorizedBuilder.AddComponentParameter(26, "RouteData", routeData);
                            notAuthorizedBuilder.AddComponentParameter(27, "Selector", "h1");
                            notAuthorizedBuilder.CloseComponent();
                        }));
                        foundBuilder.CloseComponent();
                    }));
                    authBuilder.AddAttribute(28, "NotFound", (RenderFragment)(notFoundBuilder =>
                    {
                        // Shown when no component in the Program assembly matches the address.
                        notFoundBuilder.OpenComponent<PageNotFound>(29);
                        notFoundBuilder.CloseComponent();
                    }));
                    authBuilder.CloseComponent();
                }));
                modalBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}

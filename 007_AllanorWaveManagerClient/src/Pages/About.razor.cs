/*
 * Renders the About page: a fixed server version, the product catalog version fetched from the
 * server, a fixed minimum OS version, and static contact and social-network markup. On
 * initialization it first publishes a signal asking any open product detail view to close. It then
 * reads the assembly version and awaits the catalog version from CatalogService. The whole render
 * tree is built by hand in BuildRenderTree.
 */
using Allanor.WaveManager.Client.Services.HttpServices.DatabaseServices;
using Allanor.WaveManager.Shared.DTO.Catalogs;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Pages
{
    /// <summary>
    /// The route attribute needs a compile-time constant, so PAGE_URL is const; other code can also
    /// link to the page through it.
    /// </summary>
    [Route(PAGE_URL)]
    [Authorize]
    public class AboutPage : WMComponentBase
    {
        public const string PAGE_URL = "/About";

        [Inject] private IJSRuntime                 JSRuntime { get; set; }
        [Inject] private CatalogService             _catalogService { get; set; }

        private string          _serverVersion = "4.8.0.1";
        private string          _minimumOsVersion = "4.36.2.1";
        private string          _assemblyVersion = "2.0.0.1";
        /// <summary>
        /// The page shows this initial "1.0" until the awaited catalog request completes, because
        /// Blazor renders once as soon as OnInitializedAsync first yields.
        /// </summary>
        private string          _catalogVersion = "1.0";
        private CatalogVersionDTO        _catalogVersionDTO = new ();
        private Version         _version;

        protected override async Task OnInitializedAsync()
        {
            _signalManager.PublishWebAssemblySignal(new CloseProductDetailRequestedWebAssemblySignal());
            _version = typeof(Program).Assembly.GetName().Version!;
            // The null-forgiving operator relies on GetCatalogVersionAPI replacing a null result
            // with a "1.0" DTO, so only an exception thrown by the call itself stops the version
            // from loading.
            _catalogVersion = (await _catalogService.GetCatalogVersionAPI())!.Version;
        }

        /// <summary>
        /// Each builder call carries a literal sequence number that Blazor uses to diff successive
        /// renders. The numbers must stay constant and increase in source order, so adding content
        /// means renumbering what follows rather than reusing a value.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Four nested divs set up the container, row, column and title blocks; the four
            // CloseElement calls at the end of the method close them together.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container p-3");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col-md-7 col-sm-6");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "about-title clearfix");

            // Versions
            builder.OpenElement(8, "h1");
            builder.AddContent(9, "WAVEMANAGER VERSION ");
            builder.AddContent(10, _serverVersion);
            builder.CloseElement();
            builder.OpenElement(11, "h4");
            builder.AddContent(12, "Products catalog version ");
            builder.AddContent(13, _catalogVersion);
            builder.CloseElement();

            // AddMarkupContent inserts this static HTML as raw markup without encoding, unlike the
            // AddContent calls used for the version strings.
            builder.AddMarkupContent(14, "<br>\r\n<p>Deployment centralized management software for WaveOS based WI-FI products </p>\r\n");
            builder.OpenElement(15, "p");
            builder.AddAttribute(16, "class", "about-paddingB");
            builder.AddMarkupContent(17, "\r\n    WaveManager can be used for all WaveOS Allanor products.<br>\r\n    To benefit from all its set of features without restriction, Allanor products which runs WaveOS have to be upgrated to at least ");
            builder.OpenElement(18, "b");
            builder.AddContent(19, _minimumOsVersion);
            builder.CloseElement();
            // The preceding call closed only the bold version; this one closes the paragraph that
            // holds the upgrade notice.
            builder.CloseElement();

            // Contact
            builder.AddMarkupContent(20, "\r\n<br>\r\n<h1>CONTACT US</h1>\r\n<h4>OFFICE</h4>\r\n"
                + "<p class=\"about-paddingB\">\r\n    ALLANOR<br>\r\n    1 Example Street<br>\r\n    00000 Example City - France\r\n</p>\r\n");
            builder.AddMarkupContent(21, "<h4>CLIENT SERVICE</h4>\r\n"
                + "<p class=\"about-paddingB\">\r\n"
                + "    Tel : +33 (0)1 00 00 00 00<br>\r\n"
                + "    Fax : +33 (0)1 00 00 00 01<br>\r\n"
                + "    Sales : <a href=\"mailto:sales@company.example\">sales@company.example</a><br>\r\n"
                + "    Technical Support : <a href=\"mailto:support@company.example\">support@company.example</a><br>\r\n"
                + "    Web Site : <a href=\"https://www.company.example/\" target=\"_blank\">www.company.example</a></p>\r\n"
                + "<br>\r\n");

            // Social networks
            builder.AddMarkupContent(22, "<h1>FOLLOW US</h1>\r\n"
                + "<div class=\"about-icons\"><a href=\"https://www.facebook.com/ExampleCompany\" target=\"_blank\"><i class=\"fab fa-facebook\"></i></a>\r\n"
                + "    <a href=\"https://www.youtube.com/user/examplevideo\" target=\"_blank\"><i class=\"fab fa-youtube\"></i></a>\r\n"
                + "    <a href=\"https://www.linkedin.com/company/example-company/\" target=\"_blank\"><i class=\"fab fa-linkedin-in\"></i></a></div>");

            // These four closes match, innermost first, the title, column, row and container divs
            // opened at the top.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}

/*
 * Shows the live log grid for one product and one log type taken from the route, followed by any
 * archive grids the user has opened and then the archive list. BuildRenderTree picks the syslog or
 * wmlog view by comparing ProductLogType with EProductLogType; any other value renders only the
 * header. The archive list's callbacks add render fragments to _openedBigDataArchives, which the
 * chosen view inserts between the live grid and the archive list. OnParametersSet empties that
 * list when the product or log type differs from the one last shown.
 */
using System.Collections.Generic;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

using Microsoft.JSInterop;

using Allanor.WaveManager.Client.Components;
using Allanor.WaveManager.Client.Components.BigDataArchiveComponents;
using Allanor.WaveManager.Client.Components.BigDataArchiveComponents.ViewModels;
using Allanor.WaveManager.Client.Components.ProductLogComponents;
using Allanor.WaveManager.Client.Components.ProductViewComponents;

using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

namespace Allanor.WaveManager.Client.Pages
{
    /// <summary>
    /// The :int constraint means a non-numeric log type segment does not match this route. Any
    /// authenticated user is admitted, since no policy is named.
    /// </summary>
    [Authorize]
    [Route("/ProductLog/{ProductId}/{ProductLogType:int}")]
    public class ProductLogPage : WMComponentBase
    {

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Inject]
        private IStringLocalizer<ProductLogPage> _localize { get; set; }

        [Parameter]
        public string ProductId { get; set; }

        [Parameter]
        public int ProductLogType { get; set; }

        /// <summary>
        /// Publishes the close-detail signal through the inherited _signalManager once per
        /// component instance, before base initialization. A reused instance that receives new
        /// parameters does not publish it again.
        /// </summary>
        protected override void OnInitialized()
        {
            this._signalManager.PublishWebAssemblySignal(new CloseProductDetailRequestedWebAssemblySignal());

            base.OnInitialized();
        }

        /// <summary>
        /// On the first call the stored values are null and 0, so the comparison usually differs
        /// and clears a list that is still empty. For example, going from /ProductLog/A/1 to
        /// /ProductLog/B/1 keeps the instance and drops the archives opened for A.
        /// </summary>
        protected override void OnParametersSet()
        {
            // A reused page instance drops archives opened for another product or log type.
            if (ProductId != this._shownProductId || ProductLogType != this._shownProductLogType)
            {
                this._openedBigDataArchives.Clear();
                this._shownProductId = ProductId;
                this._shownProductLogType = ProductLogType;
            }

            base.OnParametersSet();
        }


        /// <summary>
        /// All four handlers below append an archive grid to _openedBigDataArchives and re-render.
        /// Opening the same archive twice adds a second grid, and entries are removed only when the
        /// product or log type changes.
        /// </summary>
        private async void OnViewStoredSyslogArchiveDataRequested(StoredBigDataArchiveVM storedSyslogArchiveVM)
        {
            // The fragment captures the archive view model, and the grid it renders gets only that
            // archive, not ProductId.
            this._openedBigDataArchives.Add(builder =>
            {
                builder.OpenComponent(0, typeof(ProductSyslogGridComponent));
                builder.AddAttribute(1, nameof(ProductSyslogGridComponent.StoredSyslogArchive), storedSyslogArchiveVM);
                builder.CloseComponent();
            });

            // The explicit StateHasChanged makes the new grid appear without waiting for another
            // render trigger.
            this.StateHasChanged();
        }

        private async void OnViewLocalSyslogArchiveDataRequested(LocalBigDataArchiveVM<Shared.DTO.Logging.SyslogDTO> localSyslogArchive)
        {
            this._openedBigDataArchives.Add(builder =>
            {
                builder.OpenComponent(0, typeof(ProductSyslogGridComponent));
                builder.AddAttribute(1, nameof(ProductSyslogGridComponent.LocalSyslogArchive), localSyslogArchive);
                builder.CloseComponent();
            });

            this.StateHasChanged();
        }

        private async void OnViewStoredWmlogArchiveDataRequested(StoredBigDataArchiveVM storedWmlogArchiveVM)
        {
            this._openedBigDataArchives.Add(builder =>
            {
                builder.OpenComponent(0, typeof(ProductWmlogGridComponent));
                builder.AddAttribute(1, nameof(ProductWmlogGridComponent.StoredWmlogArchive), storedWmlogArchiveVM);
                builder.CloseComponent();
            });

            this.StateHasChanged();
        }

        private async void OnViewLocalWmlogArchiveDataRequested(LocalBigDataArchiveVM<Shared.DTO.Logging.WmlogDTO> localWmlogArchive)
        {
            this._openedBigDataArchives.Add(builder =>
            {
                builder.OpenComponent(0, typeof(ProductWmlogGridComponent));
                builder.AddAttribute(1, nameof(ProductWmlogGridComponent.LocalWmlogArchive), localWmlogArchive);
                builder.CloseComponent();
            });

            this.StateHasChanged();
        }

        /// <summary>
        /// The header always renders. The body depends on the route integer matching one of the two
        /// enum values.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column p-3 m-0");

            this.BuildHeader(builder);

            if (ProductLogType == (int)EProductLogType.Syslog)
            {
                this.BuildSyslogView(builder);
            }
            else if (ProductLogType == (int)EProductLogType.WmLog)
            {
                this.BuildWmlogView(builder);
            }

            builder.CloseElement();
        }

        private void BuildHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex flex-row align-items-center");

            builder.OpenElement(4, "h1");
            builder.AddAttribute(5, "style", "font-variant:small-caps");
            // The route integer is cast to EProductLogType, so a value with no matching member is
            // still passed to GetDescription.
            builder.AddContent(6, ((EProductLogType)ProductLogType).GetDescription());
            builder.CloseElement();

            // The d-none d-md-block classes hide the product summary card below the medium
            // breakpoint.
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "ms-auto d-none d-md-block");
            builder.OpenComponent<ProductSumarryCardComponent>(10);
            builder.AddComponentParameter(11, nameof(ProductSumarryCardComponent.ProductId), ProductId);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Page order is the live syslog grid for the product, then the opened archive grids oldest
        /// first, then the syslog archive list whose callbacks append to that list. Every opened
        /// fragment is added with sequence 14, so they are matched by position.
        /// </summary>
        private void BuildSyslogView(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ProductSyslogGridComponent>(12);
            builder.AddComponentParameter(13, nameof(ProductSyslogGridComponent.ProductId), ProductId);
            builder.CloseComponent();

            foreach (RenderFragment openedArchive in _openedBigDataArchives)
            {
                builder.AddContent(14, openedArchive);
            }

            builder.OpenComponent<BigDataArchiveGridComponent<SyslogDTO>>(15);
            builder.AddComponentParameter(16, "DataType", EBigDataType.Syslogs);
            builder.AddComponentParameter(17, "ProductId", ProductId);
            builder.AddComponentParameter(18, "Description", this._localize["Syslog archives"].Value);
            builder.AddComponentParameter(19, "ViewStoredBigDataArchiveDataRequested",
                EventCallback.Factory.Create<StoredBigDataArchiveVM>(this, this.OnViewStoredSyslogArchiveDataRequested));
            builder.AddComponentParameter(20, "ViewLocalBigDataArchiveDataRequested",
                EventCallback.Factory.Create<LocalBigDataArchiveVM<SyslogDTO>>(this, this.OnViewLocalSyslogArchiveDataRequested));
            builder.CloseComponent();
        }

        /// <summary>
        /// Mirrors BuildSyslogView with wmlog types, EBigDataType.Wmlogs and sequences 21–29. Both
        /// views read the same _openedBigDataArchives list, which OnParametersSet clears when the
        /// log type changes.
        /// </summary>
        private void BuildWmlogView(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ProductWmlogGridComponent>(21);
            builder.AddComponentParameter(22, nameof(ProductWmlogGridComponent.ProductId), ProductId);
            builder.CloseComponent();

            foreach (RenderFragment openedArchive in _openedBigDataArchives)
            {
                builder.AddContent(23, openedArchive);
            }

            builder.OpenComponent<BigDataArchiveGridComponent<WmlogDTO>>(24);
            builder.AddComponentParameter(25, "DataType", EBigDataType.Wmlogs);
            builder.AddComponentParameter(26, "ProductId", ProductId);
            builder.AddComponentParameter(27, "Description", this._localize["WaveManager log archives"].Value);
            builder.AddComponentParameter(28, "ViewStoredBigDataArchiveDataRequested",
                EventCallback.Factory.Create<StoredBigDataArchiveVM>(this, this.OnViewStoredWmlogArchiveDataRequested));
            builder.AddComponentParameter(29, "ViewLocalBigDataArchiveDataRequested",
                EventCallback.Factory.Create<LocalBigDataArchiveVM<WmlogDTO>>(this, this.OnViewLocalWmlogArchiveDataRequested));
            builder.CloseComponent();
        }



        #region Properties and attributes

        /// <summary>
        /// Holds one render fragment per opened archive, in the order they were opened; it is
        /// cleared when the product or log type changes.
        /// </summary>
        private List<RenderFragment> _openedBigDataArchives = new List<RenderFragment>();

        /// <summary>
        /// The product id whose archives _openedBigDataArchives currently holds; OnParametersSet
        /// compares it with ProductId.
        /// </summary>
        private string _shownProductId;

        /// <summary>
        /// The log type last seen by OnParametersSet; a change clears the opened archives along
        /// with the product id check.
        /// </summary>
        private int _shownProductLogType;

        #endregion
    }
}

/*
 * Configures and launches a bandwidth test between a client product and a server, given as a
 * product and/or an IP address, on top of the shared network-test component. Protocol, rate,
 * duration and display period live in fields that the hand-built RenderFragment binds two-way to
 * form inputs, which are disabled while _isInProgress is set. SendActionRequests packs those
 * fields into a request DTO, awaits the product service, and passes the result to the base class's
 * HandleNetworkTestResult. AreAdvancedTestPArametersValid checks the same fields.
 */
using Allanor.WaveManager.Shared.DTO.Actions;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Components;

namespace Allanor.WaveManager.Client.Components.ActionComponents
{
    public class RunBandwidthTestActionComponent : BaseRunNetworkTestActionComponent
    {
        private EBandwidthTestProtocol _protocol = EBandwidthTestProtocol.TCP;
        /// <summary>
        /// Default rate of 100, shown to the user under the "Rate (MBS)" label.
        /// </summary>
        private int _rate_MBS = 100;
        // Durée du test (en secondes)
        private int _duration_S = 20;
        // Période d'affichage des débits instantanés (en secondes)
        private int _display_S = 2;

        /// <summary>
        /// ServerProductId becomes null when no destination product view model is set. The IP
        /// address field is sent in every case.
        /// </summary>
        public override async Task SendActionRequests()
        {
            TestActionResultDTO result = await _productService.RunBandwidthTestAPI(new RunBandwidthTestRequestDTO()
            {
                ClientProductId = _sourceProductActionVM.ProductId,
                ServerProductId = _destinationProductActionVM?.ProductId,
                ServerIPAddress = _destinationIPAddress,
                Protocol = _protocol,
                Rate_MBS = _rate_MBS,
                Duration_S = _duration_S,
                Display_S = _display_S
            });
            HandleNetworkTestResult(result);
        }

        protected override string GetSourceDescription()
        {
            // The source endpoint of this test is labelled as the client.
            return _localize["Client"];
        }

        protected override string GetDestinationDescription()
        {
            // The destination endpoint is labelled as the server.
            return _localize["Server"];
        }

        protected override string GetExportFileName()
        {
            // The lookup key embeds DateTime.Now formatted with the current culture, so it differs
            // on every call.
            return _localize[$"IPerf_{DateTime.Now}"];
        }

        protected override bool AreAdvancedTestPArametersValid()
        {
            // Every value must be at least 1, and the display period cannot exceed the duration.
            // For example, 20 s with display 2 passes, while 20 s with display 30 fails. The HTML
            // max of 25 on the inputs is not checked here.
            return _rate_MBS >= 1
                && _duration_S >= 1
                && _display_S >= 1
                && _duration_S >= _display_S;
        }

        protected override RenderFragment GetAdvancedTestParametersRenderFragment()
        {
            return builder =>
            {
                // Each builder call takes the next sequence number, so the order of calls below
                // fixes the numbers each element and attribute receives.
                int seq = 0;

                builder.OpenElement(seq++, "label");
                builder.AddAttribute(seq++, "for", "inputProtocol");
                builder.AddAttribute(seq++, "class", "col-form-label col-md-2 mb-0 mb-md-2");

                builder.AddContent(seq++, _localize["Protocol"]);

                builder.CloseElement();

                builder.OpenElement(seq++, "div");
                builder.AddAttribute(seq++, "class", "col-md-4 mb-0 mb-md-2");

                builder.OpenElement(seq++, "div");
                builder.AddAttribute(seq++, "class", "input-group");
                builder.AddAttribute(seq++, "data-toggle", "tooltip");
                builder.AddAttribute(seq++, "title", _localize["Protocol"]);

                builder.OpenElement(seq++, "select");
                builder.AddAttribute(seq++, "id", "inputProtocol");
                builder.AddAttribute(seq++, "class", "form-select");
                // Locks the choice while a test runs, so the fields cannot change mid-request.
                builder.AddAttribute(seq++, "disabled", _isInProgress);
                // The select's current value is formatted from the enum field, and the binder
                // below converts the chosen option's string back into EBandwidthTestProtocol when
                // writing _protocol.
                builder.AddAttribute(seq++, "value", BindConverter.FormatValue(_protocol));
                builder.AddAttribute(seq++, "onchange", EventCallback.Factory.CreateBinder<EBandwidthTestProtocol>(this, value => _protocol = value, _protocol));

                // One option per enum member, using the GetDescription text both as the submitted
                // value and as the visible label.
                foreach (EBandwidthTestProtocol protocol in Enum.GetValues(typeof(EBandwidthTestProtocol)))
                {
                    builder.OpenElement(seq++, "option");
                    builder.AddAttribute(seq++, "value", protocol.GetDescription());
                    builder.AddContent(seq++, protocol.GetDescription());
                    builder.CloseElement();
                }

                // Closes the select, then the input-group div, then the column div, in reverse
                // order of opening.
                builder.CloseElement();

                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(seq++, "label");
                builder.AddAttribute(seq++, "class", "col-form-label col-md-2 mb-0 mb-md-2");
                builder.AddAttribute(seq++, "for", "inputRate");

                builder.AddContent(seq++, _localize["Rate (MBS)"]);

                builder.CloseElement();

                builder.OpenElement(seq++, "div");
                builder.AddAttribute(seq++, "class", "col-md-4 mb-0 mb-md-2");

                builder.OpenElement(seq++, "input");
                builder.AddAttribute(seq++, "type", "number");
                builder.AddAttribute(seq++, "id", "inputRate");
                builder.AddAttribute(seq++, "class", "form-control");
                builder.AddAttribute(seq++, "min", "1");
                builder.AddAttribute(seq++, "step", "1");
                builder.AddAttribute(seq++, "value", BindConverter.FormatValue(_rate_MBS));
                // oninput rather than onchange, so _rate_MBS updates on each edit instead of only
                // when the field loses focus.
                builder.AddAttribute(seq++, "oninput", EventCallback.Factory.CreateBinder<int>(this, value => _rate_MBS = value, _rate_MBS));
                builder.AddAttribute(seq++, "disabled", _isInProgress);
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(seq++, "label");
                builder.AddAttribute(seq++, "class", "col-form-label col-md-2 mb-0 mb-md-2");
                builder.AddAttribute(seq++, "for", "inputDuration");

                builder.AddContent(seq++, _localize["Duration (S)"]);

                builder.CloseElement();

                builder.OpenElement(seq++, "div");
                builder.AddAttribute(seq++, "class", "col-md-4 mb-0 mb-md-2");

                builder.OpenElement(seq++, "input");
                builder.AddAttribute(seq++, "type", "number");
                builder.AddAttribute(seq++, "id", "inputDuration");
                builder.AddAttribute(seq++, "class", "form-control");
                builder.AddAttribute(seq++, "min", "1");
                builder.AddAttribute(seq++, "step", "1");
                // The max of 25 only limits the browser's number control, while
                // AreAdvancedTestPArametersValid accepts any duration of at least 1.
                builder.AddAttribute(seq++, "max", "25");
                builder.AddAttribute(seq++, "value", BindConverter.FormatValue(_duration_S));
                // Writes straight into _duration_S, which SendActionRequests reads as Duration_S.
                builder.AddAttribute(seq++, "oninput", EventCallback.Factory.CreateBinder<int>(this, value => _duration_S = value, _duration_S));
                builder.AddAttribute(seq++, "disabled", _isInProgress);
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(seq++, "label");
                builder.AddAttribute(seq++, "class", "col-form-label col-md-2 mb-0 mb-md-2");
                builder.AddAttribute(seq++, "for", "inputDisplay");

                builder.AddContent(seq++, _localize["Display (S)"]);

                builder.CloseElement();

                builder.OpenElement(seq++, "div");
                builder.AddAttribute(seq++, "class", "col-md-4 mb-0 mb-md-2");

                builder.OpenElement(seq++, "input");
                builder.AddAttribute(seq++, "type", "number");
                builder.AddAttribute(seq++, "id", "inputDisplay");
                builder.AddAttribute(seq++, "class", "form-control");
                builder.AddAttribute(seq++, "min", "1");
                builder.AddAttribute(seq++, "step", "1");
                // The same browser-side cap of 25 applies to the display period, which must also
                // stay at or below the duration to validate.
                builder.AddAttribute(seq++, "max", "25");
                builder.AddAttribute(seq++, "value", BindConverter.FormatValue(_display_S));
                // Updates _display_S, the period sent as Display_S.
                builder.AddAttribute(seq++, "oninput", EventCallback.Factory.CreateBinder<int>(this, value => _display_S = value, _display_S));
                builder.AddAttribute(seq++, "disabled", _isInProgress);
                builder.CloseElement();

                builder.CloseElement();
            };
        }
    }
}

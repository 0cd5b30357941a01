#pragma warning disable 1591

#nullable restore
#nullable disable
using System;
using System.Linq;
using System.Linq.Expressions;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Allanor.WaveManager.Client.Components.SettingComponents
{
    public partial class CollectSettingComponent
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card me-md-2");
            if (_currentCollectSetting == null)
            {
                builder.OpenComponent<SpinnerComponent>(2);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "card-header d-flex flex-row align-items-center");
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", " card-tools ms-auto");
                if (_isSettingUpdated)
                {
                    builder.OpenElement(7, "button");
                    builder.AddAttribute(8, "class", "btn btn-warning");
                    builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveChangesClicked));
                    builder.AddContent(10, (string)_localize["Save"]);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(11, "button");
                    builder.AddAttribute(12, "class", "btn btn-outline-secondary");
                    builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveChangesClicked));
                    builder.AddContent(14, (string)_localize["Save"]);
                    builder.CloseElement();
                }
                builder.AddMarkupContent(15, "                &nbsp;\n                ");
                builder.OpenElement(16, "button");
                builder.AddAttribute(17, "class", "btn btn-outline-secondary");
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClicked));
                builder.AddContent(19, (string)_localize["Reset"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(20, "\n        ");
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "card-body overflow-auto");
                builder.OpenComponent<EditForm>(23);
                builder.AddComponentParameter(24, "Model", (object)_currentCollectSetting);
                builder.AddAttribute(25, "ChildContent", (RenderFragment<EditContext>)(context => childBuilder =>
                {
                    childBuilder.OpenComponent<DataAnnotationsValidator>(26);
                    childBuilder.CloseComponent();
                    childBuilder.AddMarkupContent(27, "  \n                ");
                    childBuilder.OpenComponent<ValidationSummary>(28);
                    childBuilder.CloseComponent();
                    if (_currentCollectSettingErrors.Any())
                    {
                        childBuilder.OpenElement(29, "div");
                        childBuilder.OpenElement(30, "ul");
                        foreach (string error in _currentCollectSettingErrors)
                        {
                            childBuilder.OpenElement(31, "li");
                            childBuilder.AddAttribute(32, "style", "color:red");
                            childBuilder.AddContent(33, error);
                            childBuilder.CloseElement();
                        }
                        childBuilder.CloseElement();
                        childBuilder.CloseElement();
                    }

                    childBuilder.OpenElement(34, "fieldset");
                    childBuilder.AddAttribute(35, "class", "form-group border p-3");
                    childBuilder.OpenElement(36, "legend");
                    childBuilder.AddAttribute(37, "class", "w-auto h3");
                    childBuilder.AddContent(38, (string)_localize["General"]);
                    childBuilder.CloseElement();
                    childBuilder.AddMarkupContent(39, "\n\n                    ");

                    childBuilder.OpenElement(40, "div");
                    childBuilder.AddAttribute(41, "class", "form-group");
                    childBuilder.OpenElement(42, "label");
                    childBuilder.AddAttribute(43, "for", "inputProductUnreachabilityTimeout");
                    childBuilder.AddContent(44, (string)_localize["Product unreachability timeout (seconds)"]);
                    childBuilder.CloseElement();
                    childBuilder.AddMarkupContent(45, "\n                        ");
                    childBuilder.OpenComponent<InputNumber<int>>(46);
                    childBuilder.AddAttribute(47, "class", "form-control");
                    childBuilder.AddAttribute(48, "id", "inputProductUnreachabilityTimeout");
                    childBuilder.AddAttribute(49, "min", "1");
                    childBuilder.AddAttribute(50, "max", "999");
                    childBuilder.AddAttribute(51, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSettingChanged));
                    childBuilder.AddComponentParameter(52, "Value", _currentCollectSetting.ProductUnreachabilityTimeout_S);
                    childBuilder.AddComponentParameter(53, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => { _currentCollectSetting.ProductUnreachabilityTimeout_S = value; }));
                    childBuilder.AddComponentParameter(54, "ValueExpression", (Expression<Func<int>>)(() => _currentCollectSetting.ProductUnreachabilityTimeout_S));
                    childBuilder.CloseComponent();
                    childBuilder.CloseElement();
                    childBuilder.AddMarkupContent(55, "\n\n                    ");

                    childBuilder.OpenElement(56, "div");
                    childBuilder.AddAttribute(57, "class", "form-group");
                    childBuilder.OpenElement(58, "label");
                    childBuilder.AddAttribute(59, "for", "inputProductInactivityTimeout");
                    childBuilder.AddContent(60, (string)_localize["Product inactivity timeout (minutes)"]);
                    childBuilder.CloseElement();
                    childBuilder.AddMarkupContent(61, "\n                        ");
                    childBuilder.OpenComponent<InputNumber<int>>(62);
                    childBuilder.AddAttribute(63, "class", "form-control");
                    childBuilder.AddAttribute(64, "id", "inputProductInactivityTimeout");
                    childBuilder.AddAttribute(65, "min", "1");
                    childBuilder.AddAttribute(66, "max", "999999");
                    childBuilder.AddAttribute(67, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSettingChanged));
                    childBuilder.AddComponentParameter(68, "Value", _currentCollectSetting.ProductInactivityTimeout_M);
                    childBuilder.AddComponentParameter(69, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => { _currentCollectSetting.ProductInactivityTimeout_M = value; }));
                    childBuilder.AddComponentParameter(70, "ValueExpression", (Expression<Func<int>>)(() => _currentCollectSetting.ProductInactivityTimeout_M));
                    childBuilder.CloseComponent();
                    childBuilder.CloseElement();
                    childBuilder.CloseElement();
                    childBuilder.AddMarkupContent(71, "\n\n                ");

                    childBuilder.OpenElement(72, "fieldset");
                    childBuilder.AddAttribute(73, "class", "form-group border p-3");
                    childBuilder.OpenElement(74, "legend");
                    childBuilder.AddAttribute(75, "class", "w-auto h3");
                    childBuilder.AddContent(76, (string)_localize["Statistics"]);
                    childBuilder.CloseElement();
                    childBuilder.AddMarkupContent(77, "\n                    ");
                    childBuilder.OpenElement(78, "div");
                    childBuilder.AddAttribute(79, "class", "form-row");

                    childBuilder.OpenElement(80, "div");
                    childBuilder.AddAttribute(81, "class", "form-group col-md-6");
                    childBuilder.OpenElement(82, "label");
                    childBuilder.AddAttribute(83, "for", "inputProductStatusCollectionInterval");
                    childBuilder.AddContent(84, (string)_localize["Collection interval (seconds)"]);
                    childBuilder.CloseElement();
                    childBuilder.AddMarkupContent(85, "\n                            ");
                    childBuilder.OpenComponent<InputNumber<int>>(86);
                    childBuilder.AddAttribute(87, "class", "form-control");
                    childBuilder.AddAttribute(88, "id", "inputProductStatusCollectionInterval");
                    childBuilder.AddAttribute(89, "min", "1");
                    childBuilder.AddAttribute(90, "max", "999");
                    childBuilder.AddAttribute(91, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSettingChanged));
                    childBuilder.AddComponentParameter(92, "Value", _currentCollectSetting.ProductStatusCollectionInterval_S);
                    childBuilder.AddComponentParameter(93, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => { _currentCollectSetting.ProductStatusCollectionInterval_S = value; }));
                    childBuilder.AddComponentParameter(94, "ValueExpression", (Expression<Func<int>>)(() => _currentCollectSetting.ProductStatusCollectionInterval_S));
                    childBuilder.CloseComponent();
                    childBuilder.CloseElement();
                    childBuilder.AddMarkupContent(95, "\n                        ");

                    childBuilder.OpenElement(96, "div");
                    childBuilder.AddAttribute(97, "class", "form-group col-md-6");
                    childBuilder.OpenElement(98, "label");
                    childBuilder.AddAttribute(99, "for", "inputProductStatusTransferInterval");
                    childBuilder.AddContent(100, (string)_localize["Transfer interval (seconds)"]);
                    childBuilder.CloseElement();
                    childBuilder.AddMarkupContent(101, "\n                            ");
                    childBuilder.OpenComponent<InputNumber<int>>(102);
                    childBuilder.AddAttribute(103, "class", "form-control");
                    childBuilder.AddAttribute(104, "id", "inputProductStatusTransferInterval");
                    childBuilder.AddAttribute(105, "min", "1");
                    childBuilder.AddAttribute(106, "max", "999");
                    childBuilder.AddAttribute(107, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSettingChanged));
                    childBuilder.AddComponentParameter(108, "Value", _currentCollectSetting.ProductStatusTransferInterval_S);
                    childBuilder.AddComponentParameter(109, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => { _currentCollectSetting.ProductStatusTransferInterval_S = value; }));
                    childBuilder.AddComponentParameter(110, "ValueExpression", (Expression<Func<int>>)(() => _currentCollectSetting.ProductStatusTransferInterval_S));
                    childBuilder.CloseComponent();
                    childBuilder.CloseElement();

                    childBuilder.CloseElement();
                    childBuilder.CloseElement();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
#pragma warning restore 1591

/*
 * Tags an enum member with a dashboard view name that GetDashboardView reads back. The five
 * constants give fixed view names usable as the constructor argument.
 */
using System;

namespace Allanor.WaveManager.Shared.Extensions
{
    public class DashboardViewAttribute : Attribute
    {
        public const string PRODUCT_VIEW_ID = "Product";
        public const string WIFI_VIEW_ID = "WiFi";
        public const string CELLULAR_VIEW_ID = "Cellular";
        public const string NETWORK_VIEW_ID = "Network";
        public const string LICENSE_VIEW_ID = "License";

        public string DashboardView { get; set; }

        public DashboardViewAttribute(string someProperty)
        {
            DashboardView = someProperty;
        }
    }
}

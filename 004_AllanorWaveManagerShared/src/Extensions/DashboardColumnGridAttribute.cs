/*
 * Attaches a grid column value, as text, to an enum member; GetDashboardColumnGrid returns "4"
 * when it is absent.
 */
namespace Allanor.WaveManager.Shared.Extensions
{
    public class DashboardColumnGridAttribute : Attribute
    {
        public string DashboardColumnGrid { get; set; }

        public DashboardColumnGridAttribute(string someProperty)
        {
            DashboardColumnGrid = someProperty;
        }
    }
}

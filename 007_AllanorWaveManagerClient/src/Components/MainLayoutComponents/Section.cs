/*
 * A navigation menu model: each Section groups NavItem links under a title and icon, carries an
 * open flag and a policy name, and holds an IsActive predicate that receives a URL string.
 */
using Microsoft.AspNetCore.Components.Routing;

namespace Allanor.WaveManager.Client.Components.MainLayoutComponents
{
    public class Section
    {       
        public string Title { get; set; } = string.Empty;
        public string Icon { get; set; } = string.Empty;
        public bool IsOpened { get; set; } = false;
        public string PolicyName { get; set; } = string.Empty;
        public List<NavItem> Items { get; set; } = [];
        /// <summary>
        /// The default predicate returns false for every URL, so a section counts as active only
        /// when a caller supplies its own function.
        /// </summary>
        public Func<string, bool> IsActive { get; set; } = new Func<string, bool>( (url) => false);
    }

    public class NavItem
    {
        public string Title { get; set; } = string.Empty;
        public string Href { get; set; } = string.Empty;
        public string Icon { get; set; } = string.Empty;
        public string PolicyName { get; set; } = string.Empty;
        public NavLinkMatch Match { get; set; }
    }
}

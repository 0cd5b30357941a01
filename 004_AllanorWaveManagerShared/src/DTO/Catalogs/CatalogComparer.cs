/*
 * Orders CatalogDTO entries by Model, ignoring case; any argument that is not a CatalogDTO makes
 * the cast throw.
 */
using System.Collections;

namespace Allanor.WaveManager.Shared.DTO.Catalogs
{
    public class CatalogComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            return new CaseInsensitiveComparer().Compare(((CatalogDTO)x).Model, ((CatalogDTO)y).Model);
        }
    }
}

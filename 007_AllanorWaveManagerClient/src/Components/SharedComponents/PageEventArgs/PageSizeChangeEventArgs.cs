/*
 * Event data holding a page size, taken from the constructor's items-per-page argument.
 */
using System;

namespace Allanor.WaveManager.Client.Components.SharedComponents.PageEventArgs
{
  public class PageSizeChangeEventArgs : EventArgs
  {
    public int PageSize { get; set; }

    public PageSizeChangeEventArgs(int nbItemsPerPage)
    {
      this.PageSize = nbItemsPerPage;
    }
  }
}

/*
 * Event data holding a current page number, set by the constructor and left writable.
 */
using System;

namespace Allanor.WaveManager.Client.Components.SharedComponents.PageEventArgs
{
  public class PageNumberChangeEventArgs : EventArgs
  {
    public int CurrentPage { get; set; }

    public PageNumberChangeEventArgs(int currentPage)
    {
      this.CurrentPage = currentPage;
    }
  }
}

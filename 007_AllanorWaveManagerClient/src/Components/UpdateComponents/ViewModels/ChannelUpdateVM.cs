/*
 * Plain form model carrying the old and new channel numbers of a channel update.
 */
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public class ChannelUpdateVM
    {
        [Required]
        public int OldChannel { get; set; }

        [Required]
        public int NewChannel { get; set; }
    }
}

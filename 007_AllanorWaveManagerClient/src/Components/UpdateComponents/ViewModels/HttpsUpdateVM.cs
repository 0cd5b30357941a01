/*
 * Holds the files, port and HTTP-server switch of an HTTPS update form, and its validation demands
 * only that a file is selected.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;

public class HttpsUpdateVM : IValidatableObject
{
    private IStringLocalizer _localize;

    public HttpsUpdateVM(IStringLocalizer localize)
    {
        _localize = localize;
    }

    public IReadOnlyList<IBrowserFile> Files { get; set; }
    public int Port { get; set; } = 443;
    public bool IsHttpServerDisabled { get; set; } = true;

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // A null list and an empty one both fail, while the port and the switch keep their
        // defaults of 443 and disabled unless the form changes them.
        if (Files == null || Files.Count < 1)
        {
            yield return new ValidationResult(_localize["You must select a file  !"]);
        }
    }
}

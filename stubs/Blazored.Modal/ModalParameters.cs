// stand-in for Blazored.Modal: named parameters handed to the component shown in a modal.
using System.Collections;

namespace Blazored.Modal;

public class ModalParameters : IEnumerable<KeyValuePair<string, object>>
{
    private readonly Dictionary<string, object> _parameters = new();

    public ModalParameters Add(string parameterName, object value)
    {
        _parameters[parameterName] = value;
        return this;
    }

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _parameters.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

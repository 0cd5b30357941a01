// stand-in for Blazored.Modal: options of one modal and the size/position enums.
namespace Blazored.Modal;

public class ModalOptions
{
    public ModalSize? Size { get; set; }
}

public enum ModalSize
{
    Automatic,
}

public enum ModalPosition
{
    Middle,
}

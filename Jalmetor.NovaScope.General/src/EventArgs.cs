/*
 * Event arguments carrying one settable value of the generic type.
 */
namespace Jalmetor.NovaScope.General;

public class EventArgs<T> : System.EventArgs
{
    public EventArgs(T value)
    {
        Value = value;
    }

    public T Value { get; set; }
}

/*
 * Time source, implemented by Clock (system time) and TestClock (settable value).
 */
namespace Jalmetor.Connectivity.Interfaces;

public interface IClock
{
    DateTime Now { get; }
}

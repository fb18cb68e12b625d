/*
 * Supplies the current time by reading the system's local DateTime.Now on every access.
 */
namespace Jalmetor.Connectivity;

public class Clock : Interfaces.IClock
{
    public DateTime Now => DateTime.Now;
}

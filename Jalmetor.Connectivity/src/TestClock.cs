/*
 * Clock whose time is set at construction and can be reassigned later.
 */
namespace Jalmetor.Connectivity;

public class TestClock(DateTime dateTimeToReturn) : Interfaces.IClock
{
    public DateTime Now { get; set; } = dateTimeToReturn;
}

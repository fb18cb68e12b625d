using System.Collections.Concurrent;
using System.Globalization;
using System.Xml.Linq;

namespace Jalmetor.NovaScope.General;

/// <summary>
/// Usage statistics of the system (starts, uptime, recording time, device events), kept as named
/// counters in an XML file. Safe to use from every thread.
/// </summary>
public sealed class SystemCounters
{
    private readonly ConcurrentDictionary<string, SystemCounter> counters = new();
    private readonly object fileLock = new();
    private RobustXmlFile? file;

    private SystemCounters()
    {
    }

    public static SystemCounters Instance { get; } = new();

    /// <summary>
    /// Reads the counters of the file, which later writes go to. A missing file means all zero.
    /// </summary>
    public void Read(string path)
    {
        lock (fileLock)
        {
            file = new RobustXmlFile(path);
            foreach (var element in file.Read().Root?.Elements("Counter") ?? [])
            {
                Get(element.Attribute("Name").ParseString(string.Empty)).Value = element.Attribute("Value").ParseLong(0);
            }
        }
    }

    /// <summary>
    /// Writes all counters to the file that was read; nothing happens before a read.
    /// </summary>
    public void Write()
    {
        lock (fileLock)
        {
            file?.Write(new XDocument(new XElement("Counters",
                counters.OrderBy(pair => pair.Key, StringComparer.Ordinal).Select(pair => new XElement("Counter",
                    new XAttribute("Name", pair.Key),
                    new XAttribute("Value", pair.Value.Value.ToString(CultureInfo.InvariantCulture)))))));
        }
    }

    /// <summary>
    /// The counter of that name; a new one starts at zero.
    /// </summary>
    public SystemCounter Get(string name) => counters.GetOrAdd(name, _ => new SystemCounter());
}

/// <summary>
/// One usage counter.
/// </summary>
public sealed class SystemCounter
{
    private long value;

    public long Value
    {
        get => Interlocked.Read(ref value);
        internal set => Interlocked.Exchange(ref this.value, value);
    }

    public void Increment() => Interlocked.Increment(ref value);

    public void Add(long amount) => Interlocked.Add(ref value, amount);
}

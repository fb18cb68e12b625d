/*
 * Drives Hl7Interface end to end over loopback TCP with MLLP framing, with the test playing the
 * hospital system twice: as order placer it connects to the program's listener (SendToListener),
 * and as report consumer it accepts on its own listener `his` (Answer). xUnit builds a new
 * instance for each test, so each gets its own message folder, ports and settings; the constructor
 * waits for the listener to start and Dispose stops it, closes the report connections and removes
 * the folder. Tests judge the MSA segment of acknowledgments, the archived .hl7 files, the work
 * item schedule and the fields of the report sent back.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Jalmetor.Connectivity;
using Jalmetor.Connectivity.Enums;
using Jalmetor.Connectivity.HL7.V2;
using Jalmetor.Connectivity.HL7.V2.Interfaces;
using Xunit;

namespace Jalmetor.Tests;

/// <summary>
/// Jalmetor.Connectivity.HL7.V2 against a HIS stand-in on 127.0.0.1: orders go to its listener, reports come to the
/// stand-in's port.
/// </summary>
public sealed class Hl7Tests : IDisposable
{
    /// <summary>
    /// MSH up to its time stamp; callers append message type, control id, processing id and
    /// version. Split on '|' makes the separator itself the divider, so index n of MSH is field
    /// n+1: [8] is the message type, [9] the control id.
    /// </summary>
    private const string Header = "MSH|^~\\&|HIS|Facility|NovaScope|Local|20240101120000||";

    private readonly string directory = Path.Combine(Path.GetTempPath(), "hl7-" + Guid.NewGuid());
    /// <summary>
    /// Port 0 lets the system choose; the constructor reads the chosen port after Start.
    /// </summary>
    private readonly TcpListener his = new(IPAddress.Loopback, 0);
    /// <summary>
    /// Accepted report connections stay open until Dispose, so the program still has an open
    /// connection while it waits for an answer.
    /// </summary>
    private readonly List<TcpClient> heldOpen = [];
    private readonly TestSettings settings;
    private readonly Hl7Interface hl7 = new();

    public Hl7Tests()
    {
        his.Start();
        // The test keeps this object and the interface holds it, so later property changes such as
        // TimeoutSender are seen by the interface.
        settings = new TestSettings
        {
            RemotePortNumber = ((IPEndPoint)his.LocalEndpoint).Port,
            LocalPortNumber = FreePort(),
            MessagesDirectoryPath = directory
        };
        // The listener is started by the settings alone, as the program does it.
        hl7.UpdateSettings(settings);
        // SpinUntil returns false after 5 s, which fails the test instead of letting orders go to
        // a listener that never started.
        Assert.True(SpinWait.SpinUntil(() => hl7.ListenerStatus == EHisListenerState.Started, 5000));
    }

    public void Dispose()
    {
        hl7.StopListening();
        // Not asserted: Dispose only waits so the port is released before the next test.
        SpinWait.SpinUntil(() => hl7.ListenerStatus == EHisListenerState.Stopped, 5000);
        // Closed before his.Stop so no accepted connection outlives its listener.
        heldOpen.ForEach(c => c.Dispose());
        his.Stop();
        // The first test may already have removed the folder through DeleteLocalFiles.
        if (Directory.Exists(directory))
        {
            Directory.Delete(directory, true);
        }
    }

    [Fact]
    public void OrderIsAcknowledgedArchivedAndListed()
    {
        var now = DateTime.Now;
        // PID-3 carries components; the work item keeps only the first, 4711, while the report
        // later sends the full field back.
        string ack = SendToListener(Order(now.ToString("yyyyMMddHHmmss"), "4711^^^HOSP"));

        // AA with the order's control id ORDER1 echoed in MSA-2.
        Assert.Contains("\rMSA|AA|ORDER1\r", ack);
        Assert.Single(Directory.GetFiles(directory, "*.hl7"));
        var item = Assert.Single(hl7.GetSchedule(now.AddHours(-1), now.AddHours(1)));
        // PID-7 and PID-8 give birth date and sex (M to Male); the procedure id is the first
        // component of OBR-4.
        Assert.Equal(("4711", "Müller", "Hans", "19650412", EPatientSex.Male, "ECG"),
            (item.PatientId, item.PatientFamilyName, item.PatientGivenName, item.PatientBirthDate, item.PatientSexAsSex, item.RequestedProcedureId));
        // The lookup returns the very object in the schedule, not a copy.
        Assert.Same(item, hl7.GetWorkItemById(item.WorkItemId));

        // Deleting the local files again, once the folder is gone, finds nothing to delete.
        hl7.DeleteLocalFiles();
        hl7.DeleteLocalFiles();
        Assert.False(Directory.Exists(directory));
    }

    [Fact]
    public void StopWhenAlreadyStoppedLeavesTheListenerStopped()
    {
        hl7.StopListening();
        Assert.True(SpinWait.SpinUntil(() => hl7.ListenerStatus == EHisListenerState.Stopped, 5000));

        hl7.StopListening();

        Assert.Equal(EHisListenerState.Stopped, hl7.ListenerStatus);
    }

    [Fact]
    public void CleaningAnOldOrderKeepsTheFileItSharesWithALaterOrder()
    {
        var now = DateTime.Now;
        // Two ORC/OBR pairs in one message: the first order was two days ago, the second is
        // tomorrow, and both share one archived file.
        string message = Order(now.AddDays(-2).ToString("yyyyMMddHHmmss"), "4711") +
            "ORC|NW|PLACER2|FILLER2\r" +
            $"OBR|2|PLACER2|FILLER2|ECG^Stress test^L||{now.AddDays(1):yyyyMMddHHmmss}\r";
        Assert.Contains("\rMSA|AA|ORDER1\r", SendToListener(message));
        // One message yields one work item per order.
        Assert.Equal(2, hl7.GetSchedule(DateTime.MinValue, DateTime.MaxValue).Count);

        // The cleaning timer's own handler
        typeof(Hl7Interface).GetMethod("CleanOldFiles", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!
            .Invoke(hl7, [null]);

        // Only the old order leaves the schedule.
        Assert.Single(hl7.GetSchedule(DateTime.MinValue, DateTime.MaxValue));
        // The file stays because the later order still comes from it.
        Assert.Single(Directory.GetFiles(directory, "*.hl7"));
    }

    [Theory]
    [InlineData("202401311430", "2024-01-31T14:30:00")]
    [InlineData("20240131143000+0100", "2024-01-31T14:30:00+01:00")]
    [InlineData("20240131143000.25", "2024-01-31T14:30:00.25")]
    [InlineData("", null)]
    public void OrderDatesWithoutSecondsWithFractionsWithAnOffsetOrEmptyAreAccepted(string requested, string? expected)
    {
        string ack = SendToListener(Order(requested, "4711"));

        Assert.Contains("\rMSA|AA|ORDER1\r", ack);
        // DateTimeOffset.Parse gives strings without an offset this machine's offset, so their
        // wall clock stays as written; +01:00 is converted to local time, as the order date must
        // be.
        DateTime? start = expected == null ? null : DateTimeOffset.Parse(expected).LocalDateTime;
        // The id is the start as yyyyMMddHHmmss, a dash and the family name, or "No date provided"
        // without a start; the .25 s case still matches because the id drops fractions while the
        // start keeps them.
        var item = hl7.GetWorkItemById($"{start?.ToString("yyyyMMddHHmmss") ?? "No date provided"} - Müller");
        Assert.NotNull(item);
        Assert.Equal(start, item.ScheduledProcedureStepStart);
    }

    [Theory]
    [InlineData("this is not an HL7 message", "MSA|AR||Invalid message or character set not supported")]
    [InlineData("", "MSA|AR|ORDER1|Missing \"Patient identifier\" - \"ID number\".")]
    [InlineData(Header + "ADT^A01^ADT_A01|ADT1|P|2.5.1\rPID|1||4711||Müller^Hans\r", "MSA|AE|ADT1|Message type ADT not supported.")]
    public void MessagesThatAreNotCorrectOrdersAreNotAccepted(string message, string expectedMsa)
    {
        // An empty row means an otherwise valid order with an empty patient id, since attribute
        // data cannot call Order.
        string ack = SendToListener(message.Length == 0 ? Order(DateTime.Now.ToString("yyyyMMddHHmmss"), "") : message);

        Assert.Contains("\r" + expectedMsa + "\r", ack);
        // No answer, whether AR or AE, leaves a work item behind.
        Assert.Empty(hl7.GetSchedule(DateTime.MinValue, DateTime.MaxValue));
    }

    [Fact]
    public async Task FirstReportAnsweredAaIsSuccessfulAndThePdfArrivesIntact()
    {
        var item = ReceiveOrder();
        // 70,000 bytes where 7 and 256 share no factor, so every byte value occurs; 23,334 groups
        // of 3 make 93,336 Base64 characters in OBX-5.
        var pdf = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7 % 256)).ToArray();
        string pdfPath = Path.Combine(directory, "report.pdf");
        File.WriteAllBytes(pdfPath, pdf);
        // Started first because SendMeasurement blocks until it has the answer or its timeout.
        var received = Answer("AA");

        // Version 1.0 marks the first report: OBX-11 becomes F, while 1.1 below gives C.
        var result = hl7.SendMeasurement(item, pdfPath, new Version(1, 0));

        Assert.Equal(ESendResult.Successful, result);
        string message = await received;
        Assert.Equal("MDM^T02^MDM_T02", Fields(message, "MSH")[8]);
        Assert.Equal("4711^^^HOSP", Fields(message, "PID")[3]);
        Assert.Equal("Müller^Hans", Fields(message, "PID")[5]);
        Assert.Equal("report.pdf", Fields(message, "TXA")[12]);
        var obx = Fields(message, "OBX");
        Assert.Equal("F", obx[11]);
        // The fifth component of OBX-5 holds the Base64 data; decoding it must give back every
        // byte.
        Assert.Equal(pdf, Convert.FromBase64String(obx[5].Split('^')[4]));
    }

    [Theory]
    [InlineData("AE", ESendResult.ApplicationErrorReceived)]
    [InlineData("AR", ESendResult.ApplicationRejectedReceived)]
    public async Task LaterReportAnsweredWithAnErrorOrRejectionGivesThatResult(string code, ESendResult expected)
    {
        var item = ReceiveOrder();
        string pdfPath = Path.Combine(directory, "report.pdf");
        File.WriteAllBytes(pdfPath, [1, 2, 3]);
        var received = Answer(code);

        Assert.Equal(expected, hl7.SendMeasurement(item, pdfPath, new Version(1, 1)));
        // The OBX-11 check reads the message the consumer received, which exists even when the
        // answer is an error.
        Assert.Equal("C", Fields(await received, "OBX")[11]);
    }

    [Fact]
    public async Task ReportWithoutAnswerGivesTheReceiveFailureAfterTheTimeout()
    {
        var item = ReceiveOrder();
        string pdfPath = Path.Combine(directory, "report.pdf");
        File.WriteAllBytes(pdfPath, [1, 2, 3]);
        // Set after UpdateSettings; the test expects the interface to read the timeout from this
        // object when sending.
        settings.TimeoutSender = 300;
        // Null makes the consumer read the report and never answer.
        var received = Answer(null);

        var watch = System.Diagnostics.Stopwatch.StartNew();
        Assert.Equal(ESendResult.ReceiveResponseProblem, hl7.SendMeasurement(item, pdfPath, new Version(1, 0)));
        // At least close to the 300 ms timeout and far below the 5000 ms default, so the new value
        // was used.
        Assert.InRange(watch.ElapsedMilliseconds, 250, 4000);
        // Waits for the consumer task so its read and asserts finish before Dispose.
        await received;
    }

    /// <summary>
    /// A UTF-8 ORM^O01 with control id ORDER1; the requested time goes into OBR-6, and PID-7 and
    /// PID-8 carry birth date and sex.
    /// </summary>
    private static string Order(string requested, string patientId) =>
        Header + "ORM^O01^ORM_O01|ORDER1|P|2.5.1||||||UNICODE UTF-8\r" +
        $"PID|1||{patientId}||Müller^Hans||19650412|M\r" +
        "NTE|1||a note\r" +
        "ORC|NW|PLACER1|FILLER1\r" +
        $"OBR|1|PLACER1|FILLER1|ECG^Stress test^L||{requested}\r";

    private WorkItem ReceiveOrder()
    {
        var now = DateTime.Now;
        Assert.Contains("\rMSA|AA|", SendToListener(Order(now.ToString("yyyyMMddHHmmss"), "4711^^^HOSP")));
        return Assert.Single(hl7.GetSchedule(now.AddHours(-1), now.AddHours(1)));
    }

    /// <summary>
    /// The HIS as order placer: one framed message to the program's listener, and its answer.
    /// </summary>
    private string SendToListener(string message)
    {
        using var client = new TcpClient();
        // A new connection per message; the program answers on the same connection.
        client.Connect(IPAddress.Loopback, settings.LocalPortNumber);
        var stream = client.GetStream();
        // With the timeout a missing acknowledgment fails the read instead of hanging the test.
        stream.ReadTimeout = 5000;
        WriteFrame(stream, message);
        return ReadFrame(stream);
    }

    /// <summary>
    /// The HIS as document consumer: takes one report and answers it with the given
    /// acknowledgment code, or keeps silent (null).
    /// </summary>
    private Task<string> Answer(string? code) => Task.Run(async () =>
    {
        // Cancels the accept after 5 s when the program never connects.
        using var cancel = new CancellationTokenSource(5000);
        var client = await his.AcceptTcpClientAsync(cancel.Token);
        heldOpen.Add(client);
        var stream = client.GetStream();
        stream.ReadTimeout = 5000;
        string message = ReadFrame(stream);
        if (code != null)
        {
            // The acknowledgment echoes the report's MSH control id into MSA-2, as the program
            // must match it.
            WriteFrame(stream, Header + $"ACK^T02^ACK|ACK1|P|2.5.1\rMSA|{code}|{Fields(message, "MSH")[9]}\r");
        }

        return message;
    });

    private static void WriteFrame(NetworkStream stream, string message)
    {
        // MLLP: 0x0B before the message, 0x1C 0x0D after it.
        stream.Write([0x0B, .. Encoding.UTF8.GetBytes(message), 0x1C, 0x0D]);
    }

    /// <summary>
    /// One MLLP frame, which must begin with the start byte itself.
    /// </summary>
    private static string ReadFrame(NetworkStream stream)
    {
        var bytes = new List<byte>();
        // Reads byte by byte until the last two are the end bytes; -1 means the peer closed early
        // and fails.
        while (bytes.Count < 2 || bytes[^2] != 0x1C || bytes[^1] != 0x0D)
        {
            int next = stream.ReadByte();
            Assert.NotEqual(-1, next);
            bytes.Add((byte)next);
        }

        Assert.Equal(0x0B, bytes[0]);
        // Drops the start byte and the two end bytes: count - 3.
        return Encoding.UTF8.GetString(bytes.ToArray(), 1, bytes.Count - 3);
    }

    /// <summary>
    /// Takes the first segment of that name; index 0 is the segment name, so for segments other
    /// than MSH index n is field n.
    /// </summary>
    private static string[] Fields(string message, string segment) =>
        message.Split('\r').First(s => s.StartsWith(segment + "|")).Split('|');

    private static int FreePort()
    {
        // Starts a listener on port 0 only to learn a free port, then stops it so the program can
        // bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private sealed class TestSettings : IHl7SettingsInterface
    {
        public bool IsHl7Enabled { get; set; } = true;
        public string RemoteHostName { get; set; } = "127.0.0.1";
        public int RemotePortNumber { get; set; }
        public int LocalPortNumber { get; set; }
        public int TimeoutListener { get; set; } = 5000;
        public int TimeoutSender { get; set; } = 5000;
        public string LocalApplication { get; set; } = "NovaScope";
        public string LocalFacility { get; set; } = "Local";
        public string RemoteApplication { get; set; } = "HIS";
        public string RemoteFacility { get; set; } = "Facility";
        /// <summary>
        /// Init only: the folder is fixed for the interface's lifetime, while the timeouts stay
        /// settable.
        /// </summary>
        public string MessagesDirectoryPath { get; init; } = string.Empty;
        public ECharacterSet CharacterSet { get; set; } = ECharacterSet.Utf8;
    }
}

/*
 * Serves the measurement root directory over HTTP. Run starts a background thread that accepts
 * contexts, counts in-flight requests with an interlocked counter, and either denies a request
 * with 503 or gives it its own thread. Process maps the URL path to a Resource under the root. A
 * directory gets an HTML listing of subfolders and measurements. An ".nsc" path gets a zip built
 * in TempDirectory and streamed. A pdf or jpg file is streamed directly. A synchronized list of
 * paths in transfer blocks a second concurrent download of the same path. Both processed and
 * denied contexts end in CleanupRequest, which closes the output and decrements the counter.
 */
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.ViewModel.Views;

namespace Jalmetor.NovaScope.ViewModel;

public class NovaScopeWebServer : IDisposable
{
    private const string ContentTypeZip = "application/zip";
    private const string ContentTypeHtml = "text/html";
    /// <summary>
    /// Interlocked.Increment returns the new count and a request is processed only while it is
    /// below this value. With 2, the first in-flight request gets 1 and runs, but one arriving
    /// meanwhile gets 2 and is denied. So one request is served at a time.
    /// </summary>
    private const int MaxRequests = 2;

    private readonly SettingReference<DeviceIdentificationResults> deviceIdRef;
    private readonly HttpListener listener;
    /// <summary>
    /// Holds the paths of files or measurement directories currently being sent. It is wrapped with
    /// ArrayList.Synchronized because request threads add and remove entries concurrently.
    /// </summary>
    private readonly ArrayList transfers;

    private bool disposed;
    /// <summary>
    /// Number of accepted contexts not yet cleaned up. It is incremented in ListenerThread and
    /// decremented only in CleanupRequest.
    /// </summary>
    private int requests;

    public NovaScopeWebServer(string prefix, SettingReference<DeviceIdentificationResults> deviceIdRef)
        : this(new[] { prefix }, deviceIdRef)
    {
    }

    /// <summary>
    /// Throws NotSupportedException when HttpListener is unavailable, and ArgumentNullException for
    /// both a null and an empty prefix list. The listener is only configured here; it starts
    /// listening on the thread launched by Run.
    /// </summary>
    public NovaScopeWebServer(IEnumerable<string> prefixes, SettingReference<DeviceIdentificationResults> deviceIdRef)
    {
        this.deviceIdRef = deviceIdRef;

        if (!HttpListener.IsSupported)
        {
            throw new NotSupportedException("HttpListener not supported!");
        }

        if (prefixes == null || !prefixes.Any())
        {
            throw new ArgumentNullException(nameof(prefixes), @"No prefix given to listen on!");
        }

        this.transfers = ArrayList.Synchronized(new ArrayList());
        this.listener = new HttpListener();
        foreach (var p in prefixes)
        {
            this.listener.Prefixes.Add(p);
        }
    }

    /// <summary>
    /// gets or sets the temporary directory to when preparing measurement files for download/transfer
    /// </summary>
    public string TempDirectory { get; set; } = string.Empty;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Returns immediately. The listener is started on a lowest-priority background thread, so it
    /// does not keep the process alive. Errors while starting the listener occur on that thread and
    /// are logged there; this catch covers only thread creation.
    /// </summary>
    public void Run()
    {
        try
        {
            var t = new Thread(ListenerThread)
            {
                Name = @"HttpListener",
                Priority = ThreadPriority.Lowest,
                IsBackground = true
            };
            t.Start();
        }
        catch (Exception e)
        {
            Logger.Error(
                CultureInfo.InvariantCulture,
                "NovaScopeWebServer: failed to start listener thread!",
                e);
        }
    }

    /// <summary>
    /// Skipped after disposal or when not listening. Stopping and closing the listener ends the
    /// accept loop in ListenerThread.
    /// </summary>
    public void Stop()
    {
        if (!this.disposed && this.listener.IsListening)
        {
            this.listener.Stop();
            this.listener.Close();
        }

        Logger.Info(
            CultureInfo.InvariantCulture,
            "NovaScopeWebServer: stopped.");
    }

    /// <summary>
    /// Stop runs before the disposed flag is set, so its own disposed check still lets it close the
    /// listener.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            if (disposing)
            {
                this.Stop();
                ((IDisposable)this.listener)?.Dispose();
            }

            this.disposed = true;
        }
    }

    /// <summary>
    /// Wraps an HTML fragment in a full page with the embedded CSS resource. deviceIdRef is
    /// refreshed on every call, so the heading shows the current serial number, or just the plain
    /// title when the serial number is empty.
    /// </summary>
    private string CreateHtmlPage(string text)
    {
        var sb = new StringBuilder();
        sb.AppendLine(@"<html>");
        sb.AppendLine(@"<head>");
        sb.AppendLine(@"<STYLE type='text/css'>");
        _ = sb.AppendLine(Properties.Resources.CSS);
        sb.AppendLine(@"</STYLE>");
        sb.AppendLine(@"</head>");
        sb.AppendLine(@"<body>");
        this.deviceIdRef.Update();
        if (!string.IsNullOrEmpty(this.deviceIdRef.Setting.SerialNumber))
        {
            _ = sb.AppendLine("<H1>JALMETOR NOVA - " + this.deviceIdRef.Setting.SerialNumber + "</H1>");
        }
        else
        {
            _ = sb.AppendLine("<H1>JALMETOR NOVA</H1>");
        }

        sb.AppendLine(text);
        sb.AppendLine(@"</body>");
        sb.AppendLine(@"</html>");

        return sb.ToString();
    }

    /// <summary>
    /// Folder table first, then measurement table, both for the same resource.
    /// </summary>
    private string CreateHtmlPage(Resource currentResource)
    {
        var tableDirectories = CreateDirectoryTable(currentResource);
        var tableMeasurements = CreateMeasurementsTable(currentResource);
        var table = tableDirectories + tableMeasurements;

        return this.CreateHtmlPage(table);
    }

    /// <summary>
    /// Adds a ".." row linking to the parent unless at the root, then one link per subdirectory.
    /// From the root, whose Id is "/", subdirectory "x" formats as "///x", which CleanupLink
    /// collapses to "/x".
    /// </summary>
    private static string CreateDirectoryTable(Resource currentResource)
    {
        var children = ViewFiles.ListDirectories(currentResource.Path);

        var sb = new StringBuilder("<H2>Folders: </H2>");
        _ = sb.AppendLine(@"<table>");
        if (!currentResource.IsRoot)
        {
            var relativeLink = CleanupLink(String.Format(CultureInfo.InvariantCulture, "/{0}", currentResource.Parent.Id));
            _ = sb.AppendLine(@"<tr>");
            _ = sb.AppendFormat(CultureInfo.CurrentCulture, "  <td><a href='{0}'>..</a></td>", relativeLink);
            _ = sb.AppendLine();
            _ = sb.AppendLine(@"</tr>");
        }

        foreach (var directory in children)
        {
            var relativeLink = CleanupLink(string.Format(CultureInfo.InvariantCulture, "/{0}/{1}", currentResource.Id, directory.Name));
            _ = sb.AppendLine(@"<tr>");
            _ = sb.AppendFormat(
                CultureInfo.CurrentCulture,
                "  <td><a href='{0}'>{1}</a></td>",
                relativeLink,
                directory.Name);
            _ = sb.AppendLine();
            _ = sb.AppendLine(@"</tr>");
        }

        _ = sb.AppendLine(@"</table>");
        return sb.ToString();
    }

    /// <summary>
    /// One row per measurement links to "&lt;Id&gt;/&lt;Identifier&gt;.nsc", which Process answers
    /// with a zip download. Below each row come rows for PDFs in "&lt;Identifier&gt;/PDF" and jpg
    /// files in "&lt;Identifier&gt;/Screenshots". The header has nine columns.
    /// </summary>
    private static string CreateMeasurementsTable(Resource currentResource)
    {
        var children = ViewFiles.ListMeasurementFiles(currentResource.Path);

        var sb = new StringBuilder("<H2>Measurements: </H2>");
        _ = sb.AppendLine(@"<table>");
        _ = sb.AppendLine(@"<tr class='header'>");
        _ = sb.Append(@"  <th>Patient</th>");
        _ = sb.Append(@"  <th>Physician</th>");
        _ = sb.Append(@"  <th>Date/PDF/screenshot</th>");
        _ = sb.Append(@"  <th>Length</th>");
        _ = sb.Append(@"  <th>Gender</th>");
        _ = sb.Append(@"  <th>Age</th>");
        _ = sb.Append(@"  <th>Weight[kg]</th>");
        _ = sb.Append(@"  <th>Height[cm]</th>");
        _ = sb.Append(@"  <th>Filesize</th>");
        _ = sb.AppendLine();
        _ = sb.AppendLine(@"</tr>");
        foreach (var child in children)
        {
            var relativeLink = CleanupLink(string.Format(CultureInfo.InvariantCulture, "/{0}/{1}.{2}", currentResource.Id, child.Identifier, "nsc"));
            _ = sb.AppendLine(@"<tr>");
            _ = sb.AppendFormat(
                CultureInfo.CurrentCulture,
                "  <td><a href='{0}'>{1}</a></td>",
                relativeLink,
                child.PatientName);
            _ = sb.AppendFormat(CultureInfo.CurrentCulture, "  <td>{0}</td>", child.Physician);
            _ = sb.AppendFormat(CultureInfo.CurrentCulture, "  <td>{0}</td>", child.Identifier);
            _ = sb.AppendFormat(CultureInfo.CurrentCulture, "  <td>{0}</td>", child.MeasurementLength);
            _ = sb.AppendFormat(CultureInfo.CurrentCulture, "  <td>{0}</td>", child.PatientGender);
            _ = sb.AppendFormat(CultureInfo.CurrentCulture, "  <td>{0}</td>", child.PatientAge);
            _ = sb.AppendFormat(CultureInfo.CurrentCulture, "  <td>{0}</td>", child.PatientWeight);
            _ = sb.AppendFormat(CultureInfo.CurrentCulture, "  <td>{0}</td>", child.PatientHeight);
            _ = sb.AppendFormat(CultureInfo.CurrentCulture, "  <td>{0}</td>", (child.SizeMB.ToString() + " MB"));
            _ = sb.AppendLine();
            _ = sb.AppendLine(@"</tr>");

            foreach (var f in GetFileInfo(Path.Combine(currentResource.Path, child.Identifier, "PDF"), "*.pdf"))
            {
                var relativeLink2 = CleanupLink(string.Format(CultureInfo.InvariantCulture, "/{0}/{1}/{2}/{3}", currentResource.Id, child.Identifier, "PDF", f.Name));
                _ = sb.AppendLine(@"<tr>");

                // Two empty cells put the link under the Date/PDF/screenshot column; five more
                // below place the size under Filesize, matching the nine header cells.
                _ = sb.AppendFormat(CultureInfo.CurrentCulture, "  <td></td><td></td>");

                _ = sb.AppendFormat(
                    CultureInfo.CurrentCulture,
                    "  <td><a href='{0}'>{1}</a></td>",
                    relativeLink2,
                    f.Name);
                _ = sb.AppendFormat(CultureInfo.CurrentCulture, "  <td></td><td></td><td></td><td></td><td></td>");
                // Integer division truncates: 1500 bytes shows as "1 kB", and files under 1024
                // bytes show as "0 kB".
                _ = sb.AppendFormat(CultureInfo.CurrentCulture, "  <td>{0}</td>", (f.Length / 1024).ToString() + " kB");
                _ = sb.AppendLine();
                _ = sb.AppendLine(@"</tr>");
            }

            foreach (var f in GetFileInfo(Path.Combine(currentResource.Path, child.Identifier, "Screenshots"), "*.jpg"))
            {
                var relativeLink2 = CleanupLink(string.Format(CultureInfo.InvariantCulture, "/{0}/{1}/{2}/{3}", currentResource.Id, child.Identifier, "Screenshots", f.Name));
                _ = sb.AppendLine(@"<tr>");

                _ = sb.AppendFormat(CultureInfo.CurrentCulture, "  <td></td><td></td>");

                _ = sb.AppendFormat(
                    CultureInfo.CurrentCulture,
                    "  <td><a href='{0}'>{1}</a></td>",
                    relativeLink2,
                    f.Name);
                _ = sb.AppendFormat(CultureInfo.CurrentCulture, "  <td></td><td></td><td></td><td></td><td></td>");
                _ = sb.AppendFormat(CultureInfo.CurrentCulture, "  <td>{0}</td>", (f.Length / 1024).ToString() + " kB");
                _ = sb.AppendLine();
                _ = sb.AppendLine(@"</tr>");
            }
        }

        _ = sb.AppendLine(@"</table>");
        return sb.ToString();
    }

    // report / evaluation
    private static List<FileInfo> GetFileInfo(string dataPath, string searchPattern)
    {
        var list = new List<FileInfo>();
        if (Directory.Exists(dataPath))
        {
            foreach (var t in Directory.GetFiles(dataPath, searchPattern))
            {
                var fi = new FileInfo(Path.Combine(dataPath, t));
                list.Add(fi);
            }
        }

        return list;
    }

    /// <summary>
    /// Sends the page as UTF-8 with the byte length declared up front. The no-cache headers make
    /// browsers refetch listings. The status code is left as the caller set it.
    /// </summary>
    private static void TransmitText(HttpListenerContext ctx, string html)
    {
        ctx.Response.ContentType = ContentTypeHtml;
        ctx.Response.Headers.Add(HttpResponseHeader.CacheControl, @"no-cache");
        ctx.Response.Headers.Add(HttpResponseHeader.Pragma, @"no-cache");

        var buffer = Encoding.UTF8.GetBytes(html);
        ctx.Response.ContentLength64 = buffer.Length;
        ctx.Response.OutputStream.Write(buffer, 0, buffer.Length);
    }

    private static void TransmitFile(HttpListenerContext ctx, string fileName)
    {
        // The content type comes from the extension; anything other than .pdf or .jpg, such as a
        // measurement archive, is sent as zip.
        ctx.Response.ContentType = Path.GetExtension(fileName).ToLowerInvariant() switch { ".pdf" => "application/pdf", ".jpg" => "image/jpeg", _ => ContentTypeZip };

        var buffer = new byte[2048];
        if (File.Exists(fileName))
        {
            // FileShare.None opens the file exclusively, so other opens of the same file fail
            // while it is being sent.
            using var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
            using var reader = new BinaryReader(stream);
            var num = 0;
            // Copies in 2048-byte chunks until Read returns 0; that last zero-length write adds
            // nothing.
            do
            {
                num = reader.Read(buffer, 0, buffer.Length);
                ctx.Response.OutputStream.Write(buffer, 0, num);
            }
            while (num > 0);
        }
        else
        {
            // A missing file is only logged and nothing is written to the body.
            Logger.Error(
                CultureInfo.InvariantCulture,
                "NovaScopeWebServer: error while transmitting file: file not found '" + Measurement.AnonymizePath(fileName) + "'.");
        }
    }

    /// <summary>
    /// Turns file-system paths into URL paths. Backslashes become slashes and repeated slashes are
    /// collapsed, then '%' is escaped so a literal percent in a name survives the URL decoding of
    /// LocalPath. Example: "/x\y//z%" becomes "/x/y/z%25".
    /// </summary>
    private static string CleanupLink(string link)
    {
        if (!string.IsNullOrEmpty(link))
        {
            // replace all backward slashes with slashes
            link = link.Replace(@"\", @"/");

            // replace duplicated slashes
            while (link.Contains(@"//"))
            {
                // Loops because one pass turns "///" into "//", which still needs another pass.
                link = link.Replace(@"//", @"/");
            }

            link = link.Replace("%", "%25");
        }

        return link;
    }

    /// <summary>
    /// Starts the listener, then blocks in GetContext for each request. The counter is incremented
    /// before deciding, and Deny also ends in CleanupRequest, so both branches restore it.
    /// HttpListenerException, the exit path when the listener stops, is logged as info; any other
    /// exception as an error.
    /// </summary>
    private void ListenerThread()
    {
        try
        {
            this.listener.Start();
            Logger.Info(
                CultureInfo.InvariantCulture,
                "NovaScopeWebServer: initialized, will listen for connections on " + string.Join(@" ", this.listener.Prefixes));

            while (this.listener.IsListening)
            {
                var request = this.listener.GetContext();
                if (Interlocked.Increment(ref this.requests) < MaxRequests)
                {
                    // start individual thread for each request
                    this.ProcessInThread(request);
                }
                else
                {
                    // respond with busy while we are already transmitting something
                    this.Deny(request);
                }
            }

            // ReSharper disable once HeuristicUnreachableCode
            Logger.Error(
                CultureInfo.InvariantCulture,
                "NovaScopeWebServer: listener-thread stopped.");
        }
        catch (HttpListenerException e)
        {
            Logger.Info(
                CultureInfo.InvariantCulture,
                "NovaScopeWebServer: bailing out... (HRESULT: " + e.ErrorCode.ToString() + ")");
        }
        catch (Exception e)
        {
            Logger.Error(
                CultureInfo.InvariantCulture,
                "NovaScopeWebServer: bailing out (unexpected)...",
                e);
        }
    }

    /// <summary>
    /// Must run exactly once per accepted context. The decrement sits in finally so a failed close
    /// still frees the slot; otherwise the counter would stay high and every later request would be
    /// denied.
    /// </summary>
    private void CleanupRequest(HttpListenerContext request)
    {
        try
        {
            request.Response.OutputStream.Close();
            request.Response.OutputStream.Dispose();
        }
        catch (Exception e)
        {
            Logger.Info(
                CultureInfo.InvariantCulture,
                "NovaScopeWebServer: clean-up of HTTP request leads to exception:",
                e);
        }
        finally
        {
            _ = Interlocked.Decrement(ref this.requests);
        }
    }

    /// <summary>
    /// Each request gets its own background thread, named after the raw URL.
    /// </summary>
    private void ProcessInThread(HttpListenerContext request)
    {
        // start individual thread for each request
        var t = new Thread(() => this.Process(request))
        {
            Name = "HttpRequest-" + request.Request.RawUrl,
            Priority = ThreadPriority.Lowest,
            IsBackground = true
        };
        t.Start();
    }

    /// <summary>
    /// Status and description are set before TransmitText writes, since headers go out with the
    /// first body write.
    /// </summary>
    private void Deny(HttpListenerContext request)
    {
        try
        {
            request.Response.StatusCode = 503;
            request.Response.StatusDescription = "too many requests";
            TransmitText(request, "too many parallel requests, please wait before trying again!");
        }
        finally
        {
            this.CleanupRequest(request);
        }
    }

    /// <summary>
    /// The trimmed LocalPath becomes the resource Id. For example, "/site/123.nsc" gives
    /// "site/123.nsc". A null Url returns at once but still reaches CleanupRequest through finally.
    /// </summary>
    private void Process(HttpListenerContext ctx)
    {
        try
        {
            if (ctx.Request.Url == null)
            {
                return;
            }

            var requestedResource = ctx.Request.Url.LocalPath.Trim('/');
            Logger.Info(
                CultureInfo.InvariantCulture,
                "NovaScopeWebServer: processing request for '{0}'",
                requestedResource);

            // if requested is a directory, return info about the content of that directory
            var resource = new Resource(requestedResource);
            if (resource.Exists)
            {
                // Measurements are checked before pdf/jpg; anything else that exists is listed as
                // a directory.
                if (resource.IsMeasurement)
                {
                    // When the same path is already being sent, this request only logs and ends
                    // with the default response.
                    if (!this.transfers.Contains(resource.Path))
                    {
                        try
                        {
                            // mark transfer in-progress
                            _ = this.transfers.Add(resource.Path);

                            // create archive
                            var zip = this.CreateArchive(resource);
                            Logger.Info(
                                CultureInfo.InvariantCulture,
                                "NovaScopeWebServer: starting file transfer '{0}'",
                                Measurement.AnonymizePath(zip));

                            // download measurement and results (zip file)
                            TransmitFile(ctx, zip);
                        }
                        catch (Exception e)
                        {
                            // A missing Measurement.xml or any failure in archiving or sending
                            // becomes a 404 carrying the exception message.
                            ctx.Response.StatusCode = 404;
                            ctx.Response.StatusDescription = e.Message;
                            Logger.Error(
                                CultureInfo.InvariantCulture,
                                "NovaScopeWebServer: failed to send file: " + e.Message);
                        }
                        finally
                        {
                            // remove transfer from list
                            this.transfers.Remove(resource.Path);
                        }
                    }
                    else
                    {
                        Logger.Info(
                            CultureInfo.InvariantCulture,
                            "NovaScopeWebServer: denying request, tranfer already in progress for '{0}'",
                            resource.Path);
                    }
                }
                else if (resource.IsPdfJpg)
                {
                    if (!this.transfers.Contains(resource.Path))
                    {
                        try
                        {
                            // mark transfer in-progress
                            _ = this.transfers.Add(resource.Path);

                            // download attachments from measurement (PDF and/or JPG)
                            Logger.Info(
                                CultureInfo.InvariantCulture,
                                "NovaScopeWebServer: starting file transfer '{0}'",
                                resource.Path);
                            TransmitFile(ctx, resource.Path);
                        }
                        catch (Exception e)
                        {
                            ctx.Response.StatusCode = 404;
                            ctx.Response.StatusDescription = e.Message;
                            Logger.Error(
                                CultureInfo.InvariantCulture,
                                "NovaScopeWebServer: failed to send file: " + e.Message);
                        }
                        finally
                        {
                            // remove transfer from list
                            this.transfers.Remove(resource.Path);
                        }
                    }
                    else
                    {
                        Logger.Info(
                            CultureInfo.InvariantCulture,
                            "NovaScopeWebServer: denying request, tranfer already in progress for '{0}'",
                            resource.Path);
                    }
                }
                else
                {
                    // enumerate measurements and underlying directories
                    Logger.Info(
                        CultureInfo.InvariantCulture,
                        "NovaScopeWebServer: measurement list requested for '{0}'",
                        resource.Path);
                    var html = this.CreateHtmlPage(resource);
                    TransmitText(ctx, html);
                }
            }
            else
            {
                // Paths outside the measurement root also land here, because Exists rejects them.
                ctx.Response.StatusCode = 404;
                ctx.Response.StatusDescription = "unknown resource requested";
                Logger.Info(
                    CultureInfo.InvariantCulture,
                    "NovaScopeWebServer: unknown resource requested: '{0}'",
                    resource);
            }
        }
        catch (Exception e)
        {
            Logger.Error(
                CultureInfo.InvariantCulture,
                "NovaScopeWebServer: error while processing request!",
                e);
        }
        finally
        {
            this.CleanupRequest(ctx);
        }
    }

    /// <summary>
    /// Reads Measurement.xml from the measurement directory; a null result throws
    /// FileNotFoundException, which Process turns into 404. Any earlier archive of the same name is
    /// deleted first. The returned path "&lt;TempDirectory&gt;\&lt;Identifier&gt;.nsc" is computed
    /// here, not taken from Zip.
    /// </summary>
    private string CreateArchive(Resource resource)
    {
        // create zip archive in temporary directory to avoid concurrent reads and writes on "live" measurement directories
        var file = MeasurementFile.CreateFrom(Path.Combine(resource.Path, "Measurement.xml"));
        if (file == null)
        {
            throw new FileNotFoundException();
        }

        var targetZipFileName = Path.Combine(this.TempDirectory, file.Identifier + ".nsc").Replace("/", "\\");
        if (File.Exists(targetZipFileName))
        {
            File.Delete(targetZipFileName);
        }

        file.Zip(this.TempDirectory, false);

        return targetZipFileName;
    }

    // resource in local content tree, can be either root folder, measurement sub-directory or file within a measurement
    private class Resource
    {
        /// <summary>
        /// Id "/" with the configured measurement root, read once when the class is first used.
        /// </summary>
        public static readonly Resource Root = new(
            "/",
            FactorySettings.Instance.MeasurementRootDirectory);

        /// <summary>
        /// Combines the root path with the request Id. With root "D:\data" and Id "site/123.nsc",
        /// the path becomes "D:\data\site\123" after slash conversion and ".nsc" removal, so Exists
        /// checks the measurement directory.
        /// </summary>
        public Resource(string id)
            : this(id, System.IO.Path.Combine(Root.Path, id))
        {
        }

        private Resource(string id, string path)
        {
            // An empty Id, as for a request to "/", maps to Root.
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(path))
            {
                this.Id = Root.Id;
                this.Path = Root.Path;
            }
            else
            {
                this.Id = id;
                this.Path = path.Replace(@"/", @"\").Replace(@".nsc", string.Empty);
            }
        }

        public bool IsRoot =>
            Root.Id.Equals(this.Id, StringComparison.OrdinalIgnoreCase) ||
            Root.Path.Equals(this.Path, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Tests Id, not Path, because Path has ".nsc" stripped.
        /// </summary>
        public bool IsMeasurement => this.Id.EndsWith("nsc", StringComparison.OrdinalIgnoreCase);

        public bool IsPdfJpg =>
            this.Id.EndsWith("pdf", StringComparison.OrdinalIgnoreCase) ||
            this.Id.EndsWith("jpg", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The root containment test runs before the existence checks, so paths using ".." to leave
        /// the root never count as existing.
        /// </summary>
        public bool Exists => IsWithinRoot(this.Path) && (Directory.Exists(this.Path) || File.Exists(this.Path));

        /// <summary>
        /// Builds the parent Id by stripping the root prefix and converting backslashes. With root
        /// "D:\data", the parent "D:\data\site" gives Id "/site". A parent equal to the root gives
        /// an empty Id, which the constructor maps to Root. Root is also returned at the top or
        /// when the parent is missing.
        /// </summary>
        public Resource Parent
        {
            get
            {
                if (!this.IsRoot && this.Path.StartsWith(Root.Path, StringComparison.OrdinalIgnoreCase))
                {
                    var info = new DirectoryInfo(this.Path).Parent;
                    if (info is { Exists: true })
                    {
                        var parentId = info.FullName.Substring(Root.Path.Length).Replace(@"\", @"/");
                        return new Resource(parentId, info.FullName);
                    }
                }

                return Root;
            }
        }

        public string Id { get; }

        public string Path { get; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "id: '{0}' path: '{1}' => exists: {2} isRoot: {3} isMeasurement: {4}", this.Id, this.Path, this.Exists, this.IsRoot, this.IsMeasurement);
        }

        /// <summary>
        /// GetFullPath resolves ".." segments, and trailing separators are trimmed before
        /// comparing. The match must be exact or a prefix followed by a separator, so "D:\data2" is
        /// rejected for root "D:\data".
        /// </summary>
        private static bool IsWithinRoot(string path)
        {
            var rootPath = System.IO.Path.TrimEndingDirectorySeparator(
                System.IO.Path.GetFullPath(string.IsNullOrEmpty(Root.Path) ? "." : Root.Path));
            var fullPath = System.IO.Path.TrimEndingDirectorySeparator(
                System.IO.Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path));
            return fullPath.Equals(rootPath, StringComparison.OrdinalIgnoreCase) ||
                   fullPath.StartsWith(rootPath + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
    }
}

/*
 * Wraps the Windows print system for printer selection: AvailablePrinters lists local and
 * connected queues minus virtual ones, DefaultPrinter reads the default queue and sets it through
 * winspool, and SetPrinterPreferences stores a print ticket as a printer's preferences. A failed
 * enumeration returns an empty list and a failed default lookup returns null, and both failures
 * are logged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Printing;
using System.Printing.Interop;
using System.Runtime.InteropServices;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Win32Helpers;

namespace Jalmetor.NovaScope.View.Print
{
    public class Printers
    {
        public static ReadOnlyCollection<PrintQueue> AvailablePrinters
        {
            get
            {
                try
                {
                    PrintServer printServer = new PrintServer();
                    return new ReadOnlyCollection<PrintQueue>(printServer
                                                               .GetPrintQueues(new[]
                                                                               {
                                                                                   EnumeratedPrintQueueTypes.Local,
                                                                                   EnumeratedPrintQueueTypes.Connections
                                                                               }).Where(p =>
                                                                   {
                                                                       // The filter is a case-insensitive substring test on
                                                                       // the full queue name: any name containing FAX, PDF,
                                                                       // IMAGE WRITER or XPS anywhere, such as "Office Fax
                                                                       // 2", is left out.
                                                                       String name = p.FullName.ToUpperInvariant();
                                                                       return !name.Contains("FAX") &&
                                                                              !name.Contains("PDF") &&
                                                                              !name.Contains("IMAGE WRITER") &&
                                                                              !name.Contains("XPS");
                                                                   }).ToList());
                }
                catch (Exception e) when (e is AccessViolationException || e is UnauthorizedAccessException || e is PrintSystemException)
                {
                    // Only access and print-system exceptions reach this catch; any other
                    // exception from the print server propagates to the caller.
                    Logger.Error(CultureInfo.InvariantCulture, "ViewSettings: current user has no acces to print queues, returning empty list!");
                    return new ReadOnlyCollection<PrintQueue>(new List<PrintQueue>());
                }
            }
        }

        public static PrintQueue DefaultPrinter
        {
            get
            {
                try
                {
                    return LocalPrintServer.GetDefaultPrintQueue();
                }
                catch (PrintSystemException e)
                {
                    Logger.Error(CultureInfo.InvariantCulture,
                        "ViewSettings: exception '{0}' while obtaining print queue, returning null!",
                        e.Message);
                    return null;
                }
                catch (AccessViolationException)
                {
                    Logger.Error(CultureInfo.InvariantCulture,
                        "ViewSettings: current user has no acces to default print queue, returning null!");
                    return null;
                }
            }
            set
            {
                // The bool returned by SetDefaultPrinter is discarded; value must not be null,
                // because its FullName is read.
                _ = SetDefaultPrinter(value.FullName);
            }
        }

        [DllImport("winspool.drv")]
        private static extern bool SetDefaultPrinter(string printerName);

        /// <summary>
        /// Converts the ticket to a DEVMODE byte array merged onto the printer's default settings,
        /// pins it so the garbage collector cannot move it while native code reads the pointer,
        /// frees the pin afterwards, and reports success when the helper returns 0.
        /// </summary>
        public static bool SetPrinterPreferences(string printerName, PrintTicket printTicket)
        {
            PrintTicketConverter converter = new PrintTicketConverter(printerName, PrintTicketConverter.MaxPrintSchemaVersion);
            byte[] devMode = converter.ConvertPrintTicketToDevMode(printTicket, BaseDevModeType.PrinterDefault);
            GCHandle pinnedDevMode = GCHandle.Alloc(devMode, GCHandleType.Pinned);
            var ptrDevMode = pinnedDevMode.AddrOfPinnedObject();
            var returnValue = Win32Helpers.Win32Helpers.SetPrinterPreferences(printerName, ptrDevMode);
            pinnedDevMode.Free();
            return returnValue == 0;
        }
    }
}

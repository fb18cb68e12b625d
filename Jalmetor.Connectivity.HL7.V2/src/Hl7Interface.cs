/*
 * Exposes the HL7 listener and sender through IHisInterface. UpdateSettings copies port, directory
 * and timeout into the listener's configuration, starts or stops it to match the enabled flag, and
 * reloads stored messages. Schedule and lookup queries read the listener's ReceivedMessages.
 * SendMeasurement answers an OrmItem by building a fresh Hl7Sender from the current settings and
 * sending an MDM message for a PDF. An hourly timer, and the constructor itself, prune received
 * messages older than one day using the injected clock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;

using Jalmetor.Connectivity.Enums;
using Jalmetor.Connectivity.HL7.V2.Extensions;
using Jalmetor.Connectivity.HL7.V2.Interfaces;
using Jalmetor.Connectivity.HL7.V2.MDM;
using Jalmetor.Connectivity.HL7.V2.ORM;
using Jalmetor.Connectivity.Interfaces;
using Jalmetor.NovaScope.Logging;

using Timer = System.Timers.Timer;

namespace Jalmetor.Connectivity.HL7.V2;

/// <summary>
/// Class to communiate through HL7 protocol
/// </summary>
public class Hl7Interface : IHisInterface
{
	#region Fields

	/// <summary>
	/// Supplies the current time for the CleanOldFiles cutoff. The public constructor passes a
	/// Clock.
	/// </summary>
	private readonly IClock clock;
	/// <summary>
	/// Fires every hour on a thread-pool thread and is stopped by the finalizer.
	/// </summary>
	private readonly Timer timer;


	/// <summary>
	/// Null until the first UpdateSettings call. While it is null, IsEnabled is false,
	/// DeleteLocalFiles does nothing and SendMeasurement returns IncorrectArguments.
	/// </summary>
	private IHl7SettingsInterface? hl7Settings;
	#endregion

	#region Properties/Indexers/Events

	internal Hl7Listener Listener { get; } = new();

	#endregion

	#region Constructors

	/// <inheritdoc />
	public Hl7Interface() : this(new Clock())
	{
	}

	internal Hl7Interface(IClock clock)
	{
		this.clock = clock;
		// Runs once at construction and then on every timer tick.
		CleanOldFiles();

		timer = new Timer
		{
			Interval	= TimeSpan.FromHours(1).TotalMilliseconds,
			AutoReset	= true,
			Enabled		= true
		};
		timer.Elapsed += (_, _) => CleanOldFiles();
	}

	#endregion

	#region Methods

	/// <inheritdoc />
	public EHisListenerState ListenerStatus => Listener.Status;

	/// <inheritdoc />
	public bool IsEnabled => hl7Settings?.IsHl7Enabled ?? false;

	/// <inheritdoc />
	public void StartListening()
	{
		if (IsEnabled)
		{
			Listener.Start();
		}
	}

	/// <inheritdoc />
	public void StopListening()
	{
		Listener.Stop();
	}

	/// <inheritdoc />
	public void UpdateSettings(IHisSettings settings)
	{
		if (settings is not IHl7SettingsInterface hl7SettingInterface)
		{
			throw new ArgumentException("Settings was not of type IHl7SettingsInterface, but " + settings.GetType().Name, nameof(settings));
		}

		hl7Settings = hl7SettingInterface;
		Listener.ConfigurationItems.MessagesDirectoryPath	= hl7Settings.MessagesDirectoryPath;
		Listener.ConfigurationItems.LocalPortNumber		= hl7Settings.LocalPortNumber;
		Listener.ConfigurationItems.Timeout			= hl7Settings.TimeoutListener;

		// The new port and timeout are copied first, so a listener started here uses them.
		if (hl7Settings.IsHl7Enabled
		    &&
		    Listener.Status != EHisListenerState.Started)
		{
			StartListening();
		}

		if (!hl7Settings.IsHl7Enabled
		    &&
		    Listener.Status != EHisListenerState.Stopped)
		{
			StopListening();
		}

		// Runs on every call, whether HL7 is enabled or not, with a cutoff 200 days before the
		// current time.
		Listener.ReceivedMessages.LoadMessagesFromFiles(DateTime.Now - TimeSpan.FromDays(200));
	}

	/// <inheritdoc />
	public ESendResult SendMeasurement(WorkItem workItem, string pdfFile, Version reportVersion)
	{
		ESendResult eSendResult = ESendResult.IncorrectArguments;
		// Only OrmItem work items can be answered; any other kind returns IncorrectArguments without
		// sending anything.
		if (workItem is OrmItem ormItem)
		{
			eSendResult = SendMeasurement(ormItem, pdfFile, reportVersion);
		}

		return eSendResult;
	}

	/// <inheritdoc />
	public bool AreListenerSettingsValid(IHisSettings settings)
	{
		if (settings is not IHl7SettingsInterface hl7Setting)
		{
			throw new ArgumentException("Settings was not of type IHl7SettingsInterface, but " + settings.GetType().Name, nameof(settings));
		}

		return hl7Setting.AreListenerSettingValid();
	}

	/// <inheritdoc />
	public bool AreSenderSettingsValid(IHisSettings settings)
	{
		if (settings is not IHl7SettingsInterface hl7Setting)
		{
			throw new ArgumentException("Settings was not of type IHl7SettingsInterface, but " + settings.GetType().Name, nameof(settings));
		}

		return hl7Setting.AreSenderSettingValid();
	}

	/// <inheritdoc />
	public List<WorkItem> GetSchedule(DateTime from, DateTime to)
	{
		// Both bounds are inclusive, and items with no start time are left out. For example, with
		// from 08:00 and to 12:00, a 12:00 item is included and a 12:01 item is not.
		return Listener.ReceivedMessages
			.Where(x => x.ScheduledProcedureStepStart is { } time1 &&
				    time1     >= from &&
				    x.ScheduledProcedureStepStart is { } time2 &&
				    time2 <= to)
			.Cast<WorkItem>()
			.ToList();
	}

	/// <inheritdoc />
	public WorkItem? GetWorkItemById(string id)
	{
		// Returns the first item with a matching id, or null if there is none.
		return Listener.ReceivedMessages.FirstOrDefault(x => x.WorkItemId == id);
	}

	/// <inheritdoc />
	public void DeleteLocalFiles()
	{
		if (hl7Settings != null)
		{
			DeleteLocalFiles(hl7Settings.MessagesDirectoryPath);
		}
	}

	/// <summary>
	/// First tries to delete the whole tree at once. On any failure other than a missing directory,
	/// it deletes the files one by one, logging and skipping those that fail, then recurses into
	/// each subdirectory.
	/// </summary>
	private void DeleteLocalFiles(string path)
	{
		Logger.Info($"{nameof(Hl7Interface)}: Deleting all files from {path}");
		try
		{
			Directory.Delete(path, true);
		}
		catch (DirectoryNotFoundException)
		{
			// Nothing to delete.
		}
		catch (Exception e)
		{
			Logger.Error(e, "Was not allowed to remove some part of the files, with error. Trying to remove files only");
			foreach (string file in Directory.GetFiles(path)) // Lets try to remove all files if it is possible
			{
				try
				{
					File.Delete(file);
				}
				catch (Exception ex)
				{
					Logger.Error(ex, $"Unable to remove {file}, skipping this file");
				}
			}

			foreach (string newPath in Directory.GetDirectories(path))
			{
				DeleteLocalFiles(newPath);
			}
		}
	}

	/// <summary>
	/// The default age is one day. For example, with the clock at 10:00 on day 5, the cutoff is
	/// 10:00 on day 4: an item starting 09:59 on day 4 is removed, and so is any item without a
	/// start time.
	/// </summary>
	internal void CleanOldFiles(TimeSpan? maxAge = null)
	{
		deleteMessagesBefore(maxAge ?? TimeSpan.FromDays(1));
		return;

		void deleteMessagesBefore(TimeSpan timeSpan)
		{
			var latestDateTimeOfMeasurement = clock.Now - timeSpan;
			foreach (OrmItem ormItem in Listener.ReceivedMessages
					 .Where(x =>
						 x.ScheduledProcedureStepStart < latestDateTimeOfMeasurement
						 ||
						 x.ScheduledProcedureStepStart is null))
			{
				Listener.ReceivedMessages.Remove(ormItem);
			}
		}
	}

	#endregion

	/// <inheritdoc />
	~Hl7Interface()
	{
		timer.Stop();
	}

	private ESendResult SendMeasurement(OrmItem ormItem, string pdfFilePath, Version reportVersion)
	{
		// A report version up to 1.0 is sent as a final result, anything later as a correction.
		// Version compares every set part, so 1.0.0 counts as greater than 1.0 and is sent as a
		// correction. The document number is the file name including its extension.
		var pdfItem = new PdfItem
		{
			FilePath				= pdfFilePath,
			UniqueDocumentNumber			= Path.GetFileName(pdfFilePath),
			ObservationResultStatus			= reportVersion <= new Version(1, 0) ?
				EObservationResultStatus.FinalResult :
				EObservationResultStatus.Correction
		};

		if (hl7Settings == null)
		{
			return ESendResult.IncorrectArguments;
		}
		// A new sender is built for each call, so the latest settings always apply.
		var sender = CreateHl7SenderFromSettings(hl7Settings);
		return sender.Mdm.Send(ormItem, pdfItem);
	}

	private static Hl7Sender CreateHl7SenderFromSettings(IHl7SettingsInterface hl7Setting)
	{
		return new Hl7Sender
		{
			ConfigurationItems = new Hl7SenderConfigurationItems(hl7Setting)
		};
	}
}

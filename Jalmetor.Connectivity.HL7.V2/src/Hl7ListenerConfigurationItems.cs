using System.Text;

using Jalmetor.Connectivity.HL7.V2.Extensions;
using Jalmetor.Connectivity.HL7.V2.Interfaces;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.Connectivity.HL7.V2;

/// <summary>
/// This class contains everything needed to use the HL7Listener.
/// </summary>
internal class Hl7ListenerConfigurationItems {

	#region Properties/Indexers/Events

	/// <summary>
	/// The number of the local port to listen to for incoming HL7 connections
	/// </summary>
	internal int? LocalPortNumber { get; set; }

	/// <summary>
	/// The directory path to write HL7 messages (received and sent) to.
	/// </summary>
	internal string MessagesDirectoryPath { get; set; }

	/// <summary>
	/// The number of seconds to keep an accepted connection open. 0 indicates infinite time.
	/// </summary>
	internal int? Timeout { get; set; }

	/// <summary>
	/// Indicates whether this configuration is correct.
	/// </summary>
	internal bool IsValid
	{
		get
		{
			var success = true;
			if (LocalPortNumber == null)
			{
				Logger.Warn($"HL7ListenerConfigurationItems.{nameof(LocalPortNumber)} does not have a value.");
				success = false;
			}
			else if (LocalPortNumber.Value < 1 || LocalPortNumber.Value > 65535)
			{
				Logger.Warn($"HL7ListenerConfigurationItems.{nameof(LocalPortNumber)} is {LocalPortNumber} (not valid value).");
				success = false;
			}

			// A null timeout is valid and means no timeout, the same as zero; only negative values
			// fail.
			if (Timeout != null)
			{
				if (Timeout.Value < 0)
				{
					Logger.Warn($"HL7ListenerConfigurationItems.{nameof(Timeout)} is {Timeout} (not valid value).");
					success = false;
				}
			}

			// Every check runs and logs even after an earlier one has failed, so one call reports
			// all problems.
			return success;
		}
	}

	#endregion

	#region Constructors

	internal Hl7ListenerConfigurationItems()
	{
		LocalPortNumber		= null;
		// An empty path is not checked by IsValid, so a listener can start without a messages
		// directory.
		MessagesDirectoryPath	= string.Empty;
		Timeout			= null;
	}

	internal Hl7ListenerConfigurationItems(IHl7SettingsInterface config)
	{
		MessagesDirectoryPath	= config.MessagesDirectoryPath;
		Timeout			= config.TimeoutListener;
		LocalPortNumber		= config.LocalPortNumber;
	}

	#endregion

	#region Over-rides

	/// <summary>
	/// Overrides the ToString method for displaying an object's properties in a readable string format.
	/// </summary>
	/// <returns>
	/// A readable string format.
	/// </returns>
	public override string ToString()
	{
		var stringBuilder = new StringBuilder();

		stringBuilder.Append(LocalPortNumber.ToAnonymizedString(false));
		stringBuilder.Append(" (LocalPortNumber)");

		stringBuilder.Append(", ");

		stringBuilder.Append(Timeout.ToAnonymizedString(false));
		stringBuilder.Append(" (Timeout)");

		stringBuilder.Append(", ");

		stringBuilder.Append(MessagesDirectoryPath.ToAnonymizedString(false));
		stringBuilder.Append(" (MessagesDirectoryPath)");

		return stringBuilder.ToString();
	}

	#endregion
}

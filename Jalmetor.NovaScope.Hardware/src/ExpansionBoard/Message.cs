/*
 * Represents one frame exchanged with the expansion board and the devices behind it. Each frame is
 * a message-id byte followed by payload bytes: the top three bits of the id select the device and
 * the low five bits hold the command. A message is either built from a device, a command and data
 * for sending, where ConstructedMessage yields the id byte plus data, or decoded from a received
 * frame whose first byte is an index number and whose second is the id byte. The same raw command
 * byte is read as a system command when the device is the expansion board, and as a hardware
 * command otherwise. LoggerMessage filters by device and renders protocol text through ToProtocol,
 * which uses AddLogHeader, ByteToString and BitToString for headers, multi-byte fields and bit
 * flags.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;

using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.General.Enums.NanoCore;
using Jalmetor.NovaScope.General.Enums.Nibpm;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.ExpansionBoard;

namespace Jalmetor.NovaScope.Hardware.ExpansionBoard
{
	/// <summary>
	/// A message exchanged with the expansion board.
	/// </summary>
	public class Message
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="device">Device address</param>
		/// <param name="command">The command byte.</param>
		/// <param name="data">Additional data for this message; none when left out.</param>
		public Message(ESignalSourceIdentifier device, byte command, Collection<byte>? data = null)
		{
			// Device and command are stored separately and only joined into one byte by MessageId,
			// so they must fit their masks for the id byte to decode back to the same pair.
			Device        = device;
			RawCommand    = command;
			// An omitted data argument becomes an empty collection, so MessageData is non-null for
			// messages built here.
			MessageData   = data ?? new Collection<byte>();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public Message(Collection<byte> message)
		{
			// Needs at least two bytes (index number and id byte); any further bytes become
			// MessageData.
			DecodeMessage(message);
		}

		/// <summary>
		/// Gets the Device id. 
		/// </summary>
		public ESignalSourceIdentifier Device { get; private set; }
		/// <summary>
		/// Gets the main command
		/// </summary>
		private byte RawCommand { get; set; }
		/// <summary>
		/// Gets the command as a <see cref="EHwCommand"/>.
		/// </summary>
		public EHwCommand    HwCommand     { get { return (EHwCommand)RawCommand; } }
		/// <summary>
		/// Gets the command as a <see cref="ESystemCommand"/>.
		/// </summary>
		public ESystemCommand SystemCommand { get { return (ESystemCommand)RawCommand; } }
		/// <summary>
		/// Gets the message data.
		/// </summary>
		public Collection<byte> MessageData { get; private set; }
		/// <summary>
		/// Gets the constructed message as a stream of bytes ready to be sent.
		/// </summary>
		public Collection<byte> ConstructedMessage
		{
			get 
			{ 
				// The frame starts with the combined id byte; MessageIndexNbr is not part of it,
				// so a decoded message's index number is not sent back out.
				var unfiltered = new Collection<byte>{ MessageId };
				if (MessageData != null)
				{
					// add data to create a unfiltered so we can check that we do not use a startstopcharacter in the header
					foreach(var data in MessageData)
					{
						unfiltered.Add(data);
					}
				}
				return unfiltered;
			}
		}

		/// <summary>
		/// Gets the message index number. If 0, message is not-indexed.
		/// </summary>
		public byte MessageIndexNbr { get; private set; }
		/// <summary>
		/// Gets the message id including the device id.
		/// </summary>
		private byte MessageId
		{
			get
			{
				// The device value fills the upper bits and the command the lower five, e.g. a
				// device value of 0x40 with command 0x03 gives 0x43.
				return (byte)((int)Device | RawCommand);
			}
			set
			{
				// Splits the byte with the two masks, e.g. 0x43 yields device value 0x40 and
				// command 0x03.
				Device = (ESignalSourceIdentifier)(value & DeviceMask);
				RawCommand = (byte)(value & CommandMask);
			}
		}

		/// <summary>
		/// Converts bytes to a string of hex values.
		/// </summary>
		public static string ToHexString(IEnumerable<byte>bytes)
		{
			var hexString = new StringBuilder();
			foreach(var b in bytes)
			{
				// Each byte becomes lowercase two-digit hex with a trailing space, and the final
				// Trim removes the last one, e.g. {0x0A, 0xFF} gives "0x0a 0xff"; an empty
				// sequence gives an empty string.
				hexString.Append(CultureInfo.InvariantCulture, $"0x{b:x2} ");
			}
			return hexString.ToString().Trim();
		}

		/// <summary>
		/// For debug purpose generate a string representation of this class
		/// </summary>
		public override string ToString()
		{
			// Both branches of the conditional print the same RawCommand byte as two uppercase hex
			// digits; only the enum type used for the cast differs.
			return string.Format(CultureInfo.InvariantCulture, "[{0}] {1} 0x{2} {3}", GetType().Name, 
																						 Device, 
																						 Device == ESignalSourceIdentifier.ExpansionBoard ? ((byte)SystemCommand).ToString("X2") : ((byte)HwCommand).ToString("X2"),
																					 MessageData != null ? ToHexString(ToByteArray(MessageData)) : string.Empty);
		}
		private static byte[] ToByteArray(Collection<byte> message, int offset = 0)
		{
			// With the default offset of zero, this copies the whole collection into a new array
			// of the same length.
			var messageArray = new byte[message.Count - offset];
			message.CopyTo(messageArray, offset);
			return messageArray;
		}
		/// <summary>
		/// Gets the constructed message as a string of hex values.
		/// </summary>
		public string ToHexString()
		{
			return ToHexString(ConstructedMessage);
		}

		/// <summary>
		/// Logs the protocol text of this message.
		/// </summary>
		/// <param name="isClient"> true if message is sent from PC</param>
		/// <param name="device">
		/// only log a message of this Device
		/// </param>
		public void LoggerMessage(bool isClient, ESignalSourceIdentifier device=0 )
		{
			// Messages from any device other than the requested one are dropped; the default
			// parameter is the enum value 0.
			if (Device != device)
				return;

			string message = ToProtocol(isClient);
			// ToProtocol is called without details here, so only the branches that ignore the
			// details flag add text beyond the command name.
			if (message.Length > 1)
			{
				// Text of exactly 100 characters is logged without the "MSG: " prefix; text
				// matching a device state of "Ok, 0, 0" or the fan-on label " (max speed)" is not
				// logged at all; everything else gets the prefix.
				if (message.Length == 100) {
					Logger.Info (CultureInfo.InvariantCulture, $"{message}");
				}
				else if (message.Contains ("Ok, 0, 0") || message.Contains (" (max speed)")) {
					// ignore!
				} else {
					Logger.Info (CultureInfo.InvariantCulture, $"MSG: {message}");
				}
			}
			return;
		}

		/// <summary>
		/// Converts message struct to easier readable protocol text for protocol logging
		/// </summary>
		private string ToProtocol(bool isClient, bool details=false)
		{
			// A null MessageData is logged as an error and yields an empty string, which
			// LoggerMessage then skips because its length is not above one.
			if (MessageData == null)
			{
				Logger.Error("Message.ToProtocol: MessageData was null");
				return string.Empty;
			}
			var stringBuilder = new StringBuilder();

			// Expansion-board messages start with a direction header plus the system command name,
			// while other devices start with the bare hardware command name.
			switch (Device)
			{
				case ESignalSourceIdentifier.ExpansionBoard:
				{
					stringBuilder.Append(AddLogHeader(isClient));
					stringBuilder.Append($"{SystemCommand}");
					switch (SystemCommand)
					{
						case ESystemCommand.SendStatusRequest:
							// Branches guarded by details produce output only when details is
							// true, so SendStatusRequest and ReceiveStatus show just the header
							// and name from LoggerMessage.
							if (details == false)
								break;

							stringBuilder.Append(AddLogHeader(isClient));
							stringBuilder.Append(BitToString(MessageData[0],
																			"bit0: 1 = reset the event-flags of the status-byte ",
  																			"bit1: 1 = enable WDT (perform COM-Express reset on connection loss) ", "", "", "", "", "", ""));
							break;

						case ESystemCommand.ReceiveStatus:
							if (details == false)
								break;

							stringBuilder.Append(AddLogHeader(isClient));
							stringBuilder.Append(BitToString(MessageData[0],
																		 "bit0: 1 = µC interrupt overload (reset able event) ",
 																		 "bit1: 1 = heartbeat from PC timed out (reset able event) ",
 																		 "bit2: 1 = ventilator error(reset able event)",
 																		 "bit3: 1 = ventilator is on", "", "", "", ""));
							// Status frame layout: byte 0 holds flags, byte 1 the load, bytes 2
							// and 3 the loop time read low byte first, and byte 4 the temperature.
							stringBuilder.Append(ByteToString(" Load : ", 1, 1));
							stringBuilder.Append(ByteToString(" Loop time", 2, 2));
							stringBuilder.Append(ByteToString(" Temp", 1, 4));
							break;

						case ESystemCommand.SendVersionInfoRequest:
							stringBuilder.Append(AddLogHeader(isClient));
							break;

						case ESystemCommand.ReceiveVersionInfo:
							{
								stringBuilder.Append(AddLogHeader(isClient));
								// The whole payload is handed to SystemInfo for parsing; the
								// appended fields are not separated by line breaks.
								var systemInfo = new SystemInfo(new List<byte>(MessageData).ToArray());
								stringBuilder.Append($"ExpansionBoard info: serial number: {systemInfo.SerialNumber}");
								stringBuilder.Append($"ExpansionBoard info: is stub      : {systemInfo.IsStub}");
								stringBuilder.Append($"ExpansionBoard info: is bootloader: {systemInfo.IsBootLoader}");
								stringBuilder.Append($"ExpansionBoard info: fw version   : {systemInfo.FirmwareVersion}");
								stringBuilder.Append($"ExpansionBoard info: fw-if number : {systemInfo.InterfaceVersion}");
								var refNbr = systemInfo.ReferenceNumber;
								stringBuilder.Append($"ExpansionBoard info: ref number   : {refNbr.IsValid}");
								break;
							}

						case ESystemCommand.SendRelativeTimeRequest:
							stringBuilder.Append(AddLogHeader(isClient));
							break;

						case ESystemCommand.ReceiveRelativeTime:
							stringBuilder.Append(AddLogHeader(isClient));
							// The relative time is three bytes, most significant first, e.g.
							// {0x01, 0x02, 0x03} renders " Time 0x010203(66051)".
							stringBuilder.Append(ByteToString(" Time", 3, 0, true));
							break;

						case ESystemCommand.SendSystemParameter:
							if (details == false)
								break;

							stringBuilder.Append(AddLogHeader(isClient));
							stringBuilder.Append("param :" + MessageData[0].ToString("X02") + " ");
							// Byte 0 is the parameter id; a second byte is a one-byte value, and
							// with three bytes the value is printed with byte 2 as the high byte.
							// Any other count shows only the id.
							switch (MessageData.Count)
							{
								case 1:
									break;
								case 2:
									stringBuilder.Append("0x" + MessageData[1].ToString("X02"));
									break;
								case 3:
									stringBuilder.Append("0x" + MessageData[2].ToString("X02") + MessageData[1].ToString("X02"));
									break;
							}
							break;

						case ESystemCommand.SendFanControl:
							stringBuilder.Append(AddLogHeader(isClient));
							// Bit 0 set appends the fan-on text and bit 1 set appends "fan off";
							// an empty payload adds only the header.
							if (MessageData?.Count > 0)
								stringBuilder.Append(BitToString(MessageData[0], "SendFanControl fan on (max speed) ", "fan off  ", "", "", "", "", "", ""));
							break;

						case ESystemCommand.ReceiveFanSettings:
							stringBuilder.Append(AddLogHeader(isClient));
							if (MessageData?.Count > 0)
								stringBuilder.Append(BitToString(MessageData[0], " ReceiveFanSettings fan on (max speed) ", "fan off  ", "", "", "", "", "", ""));
							break;

						case ESystemCommand.ReceiveStartStopRequest:
							stringBuilder.Append(AddLogHeader(isClient));
							break;

						default:
							// do not care
							break;
					}
					break;
				}
				default:
				{
					// Text for the device branch is appended straight after the command name, with
					// no separator.
					stringBuilder.Append(HwCommand);
					switch (HwCommand)
					{
						case EHwCommand.ReceiveSampleData:
							break;

						case EHwCommand.SendLiteralCommand:
							// extract here only if we have full information
							if (details == false)
								break;

							stringBuilder.Append(AddLogHeader(isClient));
							var command = ECommandId.None;
							// Byte 4 carries the command id; if the payload is too short the id
							// stays None and no command-specific fields are appended.
							if (MessageData.Count > 4)
							{
								command = (ECommandId)MessageData[4];
								stringBuilder.Append(" Id" + command);
							}
							switch (command)
							{
								case ECommandId.CuffUsage: // write includes length and is different from response!
									if (MessageData.Count > 6)
										stringBuilder.Append(ByteToString(" Cuff", 1, 5));
									break;
								case ECommandId.Execute: // write includes length and is different from response!
									stringBuilder.Append(ByteToString(" Execute ", 1, 5));
									break;
								case ECommandId.Mode: // write includes length and is different from response!
									if (MessageData.Count > 6)
										stringBuilder.Append(ByteToString(" Mode", 1, 5));
									break;
								case ECommandId.Status: // write includes length and is different from response!
									if (MessageData.Count > 6)
										stringBuilder.Append(ByteToString(" TimeMs", 2, 5, true));
									break;
								case ECommandId.PatientData: // write includes length and is different from response!
									// Patient fields are two-byte values read low byte first at
									// offsets 5, 7 and 9, followed by a one-byte gender at offset
									// 11.
									stringBuilder.Append(ByteToString(" Age (M)", 2, 5));
									stringBuilder.Append(ByteToString(" Weight", 2, 7));
									stringBuilder.Append(ByteToString(" Length", 2, 9));
									stringBuilder.Append(ByteToString(" Gender", 1, 11));
									break;
								case ECommandId.VersionInfo: // write includes length and is different from response!
									stringBuilder.Append(" Info " + (EVersionInfoId)MessageData[5]);
									break;
								default:
									break;
							}
							break;

						case EHwCommand.SendDeviceStateRequest:
							if (details == false)
								break;

							stringBuilder.Append(AddLogHeader(isClient));
							break;

						case EHwCommand.ReceiveDeviceState:
							if (MessageData.Count < 4)
								break;
							// A status byte of 0 is shown as StartingUp. The warning is
							// big-endian in bytes 2 and 3.
							var commStatus = MessageData[0] == 0 ? (int)EHwCommunicationStatus.StartingUp : MessageData[0];
							var state = MessageData[1];
							int warning = MessageData[2] << 8 | 
							              MessageData[3];

							// For example, data {0x00, 0x02, 0x01, 0x05} appends "StartingUp, 2,
							// 261", since 0x0105 is 261.
							stringBuilder.Append(((EHwCommunicationStatus)commStatus) + ", " + state + ", " + warning );
							break;

						case EHwCommand.SendDeviceParam:
							if (details == false)
								break;
							stringBuilder.Append(AddLogHeader(isClient));
							// A single byte is a read request for that parameter; longer payloads
							// are a write whose value follows in bytes 1 and 2, low byte first.
							if (MessageData.Count == 1)
								stringBuilder.Append(" Request " + ((NibpmDeviceParam)MessageData[0]));
							else
							{
								stringBuilder.Append(" Write " + (NibpmDeviceParam)MessageData[0]);
								stringBuilder.Append(ByteToString(" value", 2, 1));
							}
							break;
						
						case EHwCommand.ReceiveDeviceParameter:
							if (details == false)
								break;

							stringBuilder.Append(AddLogHeader(isClient));
							stringBuilder.Append(" " + (NibpmDeviceParam)MessageData[0] + ByteToString(" value", 2, 1));
							break;
						
						case EHwCommand.ReceiveLiteralCommand:
							if (details == false)
								break;

							stringBuilder.Append(AddLogHeader(isClient));
							var response = ECommandId.None;
							if (MessageData.Count > 4)
							{
								response = (ECommandId)MessageData[4];
								stringBuilder.Append(" Id" + response);
							}
							switch (response)
							{
								case ECommandId.CuffUsage: // Response
									break;
								case ECommandId.Status:
									// Response layout after the id at byte 4: a two-byte time at
									// 5, single bytes at 7 and 8, a four-byte warning at 9, and
									// single bytes at 13 through 19, all read low byte first.
									stringBuilder.Append(ByteToString(" Time S", 2, 5));
									stringBuilder.Append(ByteToString(" Mode", 1, 7));
									stringBuilder.Append(ByteToString(" Error", 1, 8));
									stringBuilder.Append(ByteToString(" Warning", 4, 9));
									stringBuilder.Append(ByteToString(" Misc", 1, 13));
									stringBuilder.Append(ByteToString(" Cuff", 1, 14));
									stringBuilder.Append(ByteToString(" Phy", 1, 15));
									stringBuilder.Append(ByteToString(" BT PH", 1, 16));
									stringBuilder.Append(ByteToString(" PH I", 1, 17));
									stringBuilder.Append(ByteToString(" C Cont", 1, 18));
									stringBuilder.Append(ByteToString(" ModFl", 1, 19));
									break;
								case ECommandId.VersionInfo:
									break;
								case ECommandId.PatientData:
									break;
								case ECommandId.Mode:
									break;
								default:
									break;
							}
							break;

						default:
							// DoNotCare
							break;
					}
					break;
				}
			}
			return stringBuilder.ToString();
		}

		private string AddLogHeader(bool isClient)
		{
			var protocolLine = new StringBuilder();

			if (Device == ESignalSourceIdentifier.ExpansionBoard) // From PC to ExpansionBoard and back
			{
				// Replies are marked with two tabs so that both directions can be told apart in
				// the log.
				protocolLine.Append(isClient ? "PC->EX " : "EX->PC \t\t");
				protocolLine.Append(" com: ");
				protocolLine.Append($"{(byte)SystemCommand:X02} {SystemCommand}");
			}
			else
			{
				protocolLine.Append(isClient ? "PC->NANO " : "NANO->PC \t\t");
				protocolLine.Append(" com: ");
				// The byte printed is RawCommand cast through the system command type, followed by
				// the hardware command name.
				protocolLine.Append($"{(byte)SystemCommand:X02} {HwCommand}");
			}
			return protocolLine.ToString();
		}

		private string ByteToString(string header, int count, int offset = 0, bool big = false)
		{
			// Shares ToProtocol's null handling: logs an error and returns an empty string.
			if (MessageData == null)
			{
				Logger.Error("Message.ByteToString: MessageData was null");
				return string.Empty;
			}
			var sb = new StringBuilder(header + " 0x");

			switch (count)
			{
				case 1:
					sb.Append(MessageData[offset].ToString("X02"));
					sb.Append("(" + MessageData[offset].ToString("D") + ")");
					break;

				case 2:
					// Without big, the byte at offset+1 is the high byte, e.g. {0x34, 0x12} at
					// offset 0 renders "0x1234(4660)"; with big, the order is reversed.
					sb.Append(big ? MessageData[offset].ToString("X02") + MessageData[offset+1].ToString("X02") : MessageData[offset+1].ToString("X02") + MessageData[offset].ToString("X02"));
					sb.Append('(');
					sb.Append(big ? ((MessageData[offset] << 8) + MessageData[offset+1]).ToString("D") : ((MessageData[offset+1] << 8) + MessageData[offset]).ToString("D"));
					sb.Append(')');
					break;

				case 3:
					sb.Append(big ? MessageData[offset].ToString("X02") + MessageData[offset+1].ToString("X02") + MessageData[offset+2].ToString("X02") : MessageData[offset+2].ToString("X02") + MessageData[offset+1].ToString("X02") + MessageData[offset].ToString("X02"));
					sb.Append('(');
					sb.Append(big ? ((MessageData[offset] << 16) + (MessageData[offset+1] << 8) + MessageData[offset+2]).ToString("D") : ((MessageData[offset+2] << 16) + (MessageData[offset+1] << 8) + MessageData[offset]).ToString("D"));
					sb.Append(')');
					break;

				case 4:
					sb.Append(big ? MessageData[offset].ToString("X02") + MessageData[offset+1].ToString("X02") + MessageData[offset+2].ToString("X02") + MessageData[offset+3].ToString("X02") : MessageData[offset+3].ToString("X02") + MessageData[offset+2].ToString("X02") + MessageData[offset+1].ToString("X02") + MessageData[offset].ToString("X02"));
					sb.Append('(');
					// The sum is computed as an int, so a most significant byte of 0x80 or more
					// prints as a negative decimal.
					sb.Append(big ? ((MessageData[offset] << 24) + (MessageData[offset+1] << 16) + (MessageData[offset+2] << 8) + MessageData[offset+3]).ToString("D") : ((MessageData[offset+3] << 24) + (MessageData[offset+2] << 16) + (MessageData[offset+1] << 8) + MessageData[offset]).ToString("D"));
					sb.Append(')');
					break;

				// Any count other than 1 to 4 returns just the header followed by " 0x".
				default:
					break;
			}
			return sb.ToString();
		}

		private static string BitToString(byte data, string bit0="", string bit1="", string bit2="", string bit3="", string bit4="", string bit5="", string bit6="", string bit7="")
		{
			var sb = new StringBuilder();
			// Labels for the set bits are concatenated from bit 0 to bit 7, e.g. 0x09 yields the
			// bit0 label followed by the bit3 label.
			sb.Append((data & 0x01) != 0 ? bit0 : string.Empty);
			sb.Append((data & 0x02) != 0 ? bit1 : string.Empty);
			sb.Append((data & 0x04) != 0 ? bit2 : string.Empty);
			sb.Append((data & 0x08) != 0 ? bit3 : string.Empty);
			sb.Append((data & 0x10) != 0 ? bit4 : string.Empty);
			sb.Append((data & 0x20) != 0 ? bit5 : string.Empty);
			sb.Append((data & 0x40) != 0 ? bit6 : string.Empty);
			sb.Append((data & 0x80) != 0 ? bit7 : string.Empty);
			return sb.ToString();
		}

		#region Private Constants and attributes

		/// <summary>
		/// The two masks split the id byte without overlap: the top three bits for the device and
		/// the low five for the command.
		/// </summary>
		private const byte DeviceMask  = 0xE0;
		private const byte CommandMask = 0x1F;
		#endregion Private Constants

		#region Private Methods

		private void DecodeMessage(Collection<byte> message)
		{
			int msgLength = message.Count;

			// Byte 0 is kept as the index number; a value of 0 marks the message as not indexed.
			MessageIndexNbr = message[0];
 			// Assigning through the MessageId setter fills both Device and RawCommand from this
 			// one byte.
 			MessageId  = message[1];

			MessageData = new Collection<byte>();
			// Every byte after the first two becomes payload, so a two-byte frame yields empty
			// MessageData.
			for (int i = 2; i < msgLength; i++)
			{
				MessageData.Add(message[i]);
			}
		}

		#endregion Private Methods
	}
}

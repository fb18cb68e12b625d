using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.ExpansionBoard;

namespace Jalmetor.NovaScope.Hardware.ExpansionBoard
{
	/// <summary>
	/// Status of the expansion board.
	/// </summary>
	public sealed class ExpansionBoardStatus : HwStatus, IExpansionBoardStatus
	{
		/// <summary>
		/// Computed once by deserialising a zeroed 100-byte buffer, so 100 must stay at least as
		/// large as the base header plus the 15 bytes this class appends. If fields are added and
		/// the sum passes 100, the type initialiser throws.
		/// </summary>
		internal static readonly int Size = new ExpansionBoardStatus(new byte[100]).ObjectSize;

		/// <summary>
		/// Bit enumerations for the device status.
		/// </summary>
		[Flags]
		enum EWarning: int
		{
			/// <summary>
			/// Flag values are the warning ids exposed through CurrentWarningId. They are not the
			/// bit positions of the device status byte, which uses its own layout in the device
			/// constructor.
			/// </summary>
			NoWarning = 0x00,
			FanError = 0x01,
			CpuOverload = 0x02,
			TemperatureHigh = 0x04,
			HeartbeatTimeout = 0x08
		}

		/// <summary>
		/// Constructor from device data. Cannot be used for serialisation! Use <see cref="IHwObject.DeepCopy"/>
		/// </summary>
		/// <param name="origin">The hardware object that supplied this data.</param>
		/// <param name="absoluteTime">The time that this state was recorded.</param>
		/// <param name="state">The state of communication.</param>
		/// <param name="data">The array of bytes that represent a device status.</param>
		public ExpansionBoardStatus(IHwDeviceFunctionality origin, double absoluteTime, EHwCommunicationStatus state, Collection<byte> data)
			: base(origin, absoluteTime, false, 0, 0, state)
		{
			// Device byte 0 bits: 0x01 overload, 0x02 heartbeat timeout, 0x04 fan error, 0x08 fan
			// on. This order differs from the EWarning values.
			CpuOverload   = (data[0] & 0x01) > 0;
			HeartbeatTimeout = (data[0] & 0x02) > 0;
			FanError= (data[0] & 0x04) > 0;
			FanActive = (data[0] & 0x08) > 0;
			CpuLoad = data[1];
			// Loop time arrives big-endian in bytes 2 and 3. For example, 0x01 0x2C gives 300.
			MainLoopTime = data[2] << 8 | data[3];
			Temperature = data[4];

			//	now see if there is a warning and which one
			if (FanError)
			{
				// Only one warning is reported, in priority order: fan error, CPU overload,
				// temperature, heartbeat. If no branch matches, CurrentWarningId is left
				// unchanged.
				CurrentWarningId = (int)EWarning.FanError;
			}
			else
			if (CpuOverload)
			{
				CurrentWarningId = (int)EWarning.CpuOverload;
			}
			else if( Temperature > 55 ) // Embedded controller overheats above 55 celsius
			{
				// The limit is strict, so 55 itself raises no warning and 56 does.
				CurrentWarningId = (int)EWarning.TemperatureHigh;
			}
			else
			if (HeartbeatTimeout)
			{
				CurrentWarningId = (int)EWarning.HeartbeatTimeout;
			}
		}

		/// <summary>
		/// Constructor from binary array
		/// </summary>
		public ExpansionBoardStatus(byte[] value)
		{
			LoadBytes(value);
		}

		#region IStatus Members

		/// <summary>
		/// Load a serialized stream of bytes to this status class instance (e.g. for diskstream retrieval)
		/// Load our parameters from a byte-array. The order is currently:
		///		- MainLoopTime, 4bytes -> Int32
		///		- CpuLoad, 4bytes -> Int32
		///		- Temperature, 1byte -> Byte
		///		- CpuOverload, 1byte -> Bool
		///		- FanActive, 1byte -> Bool
		///		- FanError, 1byte -> Bool
		///		- HeartbeatTimeout, 1bytes -> Bool
		/// </summary>
		/// <param name="data">The byte-array to load data from</param>
		/// <returns>The nbr of bytes that were loaded</returns>
		public override int LoadBytes(byte[] data)
		{
			// Base fields come first, and the returned index is where this class's fields start.
			// The field order here must match ConvertToDiskValue exactly.
			int loadIndex = base.LoadBytes(data);

			// BitConverter uses machine byte order, so stored data is only portable between
			// machines of the same endianness.
			MainLoopTime = BitConverter.ToInt32(data, loadIndex);
			loadIndex += sizeof(Int32);

			CpuLoad = BitConverter.ToInt32(data, loadIndex);
			loadIndex += sizeof(Int32);

			Temperature = data[loadIndex];
			loadIndex += sizeof(Byte);

			CpuOverload = BitConverter.ToBoolean(data, loadIndex);
			loadIndex += sizeof(Boolean);

			FanActive = BitConverter.ToBoolean(data, loadIndex);
			loadIndex += sizeof(Boolean);

			FanError = BitConverter.ToBoolean(data, loadIndex);
			loadIndex += sizeof(Boolean);

			HeartbeatTimeout = BitConverter.ToBoolean(data, loadIndex);
			loadIndex += sizeof(Boolean);

			// The total returned is the base size plus 15 (4 + 4 + 1 + 1 + 1 + 1 + 1). Size
			// depends on this value.
			return loadIndex;
		}

		/// <summary>
		/// Convert the class instance to a serialized form
		/// </summary>
		/// <returns>The Serialised</returns>
		public override byte[] ConvertToDiskValue()
		{
			var diskData = new List<byte>();
			// The write order mirrors LoadBytes. Reordering either method alone corrupts stored
			// statuses.
			diskData.AddRange(base.ConvertToDiskValue());

			diskData.AddRange(BitConverter.GetBytes(MainLoopTime));
			diskData.AddRange(BitConverter.GetBytes(CpuLoad));
			diskData.Add(Temperature);
			diskData.AddRange(BitConverter.GetBytes(CpuOverload));
			diskData.AddRange(BitConverter.GetBytes(FanActive));
			diskData.AddRange(BitConverter.GetBytes(FanError));
			diskData.AddRange(BitConverter.GetBytes(HeartbeatTimeout));

			return diskData.ToArray();
		}
		#endregion IStatus Members

		/// <summary>
		/// Creates a copy of this status class instance
		/// </summary>
		/// <returns>A new status class instance</returns>
		public override IHwStatus DeepCopy()
		{
			// Round-trips through the disk format, so only fields that are serialised survive the
			// copy.
			return new ExpansionBoardStatus(ConvertToDiskValue());
		}

		/// <summary>
		/// For debug purpose generate a string representation of this class
		/// </summary>
		/// <returns>The string representation</returns>
		public override string ToString()
		{
			 return string.Format(CultureInfo.InvariantCulture,"[{0}] {1}, {2}%, {3}, {4}, {5}, {6}, {7}, LastError: {8}, CurrentWarning: {9}", GetType().Name, 
				                                                                    MainLoopTime,
				                                                                    CpuLoad, 
				                                                                    Temperature, 
				                                                                    CpuOverload, 
				                                                                    FanActive, 
				                                                                    FanError, 
				                                                                    HeartbeatTimeout,
				                                                                    LastErrorId,
				                                                                    CurrentWarningId);
		}

		#region Public Properties
		/// <summary>
		/// Gets the main loop time [us]
		/// </summary>
		public int MainLoopTime { get; private set; }
		/// <summary>
		/// Gets the CPU load [%]
		/// </summary>
		public int CpuLoad { get; private set; }
		/// <summary>
		/// Gets the CPU temperature [°C]
		/// </summary>
		public byte Temperature { get; private set; }
		/// <summary>
		/// Gets the = CPU is in overload state
		/// </summary>
		public bool CpuOverload { get; private set; }
		/// <summary>
		/// Gets the = fan is switched on
		/// </summary>
		public bool FanActive { get; private set; }
		/// <summary>
		/// Gets the = fan cannot be controlled
		/// </summary>
		public bool FanError { get; private set; }
		/// <summary>
		/// Gets the = PC heartbeat has timed out
		/// </summary>
		public bool HeartbeatTimeout { get; private set; }
		#endregion Public Properties
	}
	}

/*
 * Converts between the character-set names an HL7 v2 MSH segment carries ("ASCII", "8859/1",
 * "UNICODE UTF-8"), the ECharacterSet values and the .NET Encoding used to turn message bytes into
 * text and back. To read the character set of incoming bytes, the bytes are first parsed with
 * NHapi's PipeParser as version 2.5.1 and the first repetition of the MSH character-set field is
 * mapped. The Encoding chosen from the result then drives GetMessageAsString and
 * GetMessageAsBytes.
 */
using System;
using System.Text;

using Jalmetor.Connectivity.Enums;
using Jalmetor.NovaScope.Logging;

using NHapi.Base;
using NHapi.Base.Model;
using NHapi.Base.Parser;
using NHapi.Model.V251.Segment;

namespace Jalmetor.Connectivity.HL7.V2;

internal static class CharacterEncoding
{
	#region Methods

	/// <summary>
	/// Trims before matching, so an empty or all-blank name counts as ASCII, while any other name
	/// returns null.
	/// </summary>
	private static ECharacterSet? GetCharacterSet(string characterSetAsString)
	{
		characterSetAsString = characterSetAsString.Trim();
		switch (characterSetAsString)
		{
			case "":
			case "ASCII":		return ECharacterSet.Ascii;
			case "8859/1":		return ECharacterSet.Latin1;
			case "UNICODE UTF-8":	return ECharacterSet.Utf8;
			default:		return null;
		}
	}

	internal static ECharacterSet? GetCharacterSet(byte[] messageAsBytes)
	{
		try
		{
			var messageAsStringBuilder = new StringBuilder();

			// Each byte is widened to one char, so the header can be parsed before the real
			// encoding is known. A multi-byte UTF-8 sequence becomes several chars here, but the
			// ASCII delimiters and MSH values still parse.
			foreach (byte b in messageAsBytes)
			{
				messageAsStringBuilder.Append((char)b);
			}

			string messageAsString	= messageAsStringBuilder.ToString();
			var parser		= new PipeParser();
			var message		= (IGroup)parser.Parse(messageAsString, "2.5.1");
			var mshSegment		= message.GetStructure("MSH") as MSH;

			// A message with no MSH segment, or with an empty character-set field, is treated as
			// ASCII.
			if (mshSegment != null && mshSegment.CharacterSetRepetitionsUsed > 0)
			{
				return GetCharacterSet(mshSegment.GetCharacterSet(0).Value);
			}
			return ECharacterSet.Ascii;
		}
		catch (Exception e)
		{
			Logger.Error(e, "Problem occurred while determining character set used in HL7 message.");
			// Parse errors return null, the same result as an unrecognised character-set name.
			return null;
		}
	}

	/// <summary>
	/// Only the first repetition is written. An enum value outside the three handled cases throws.
	/// </summary>
	internal static void SetCharacterSet(MSH nHapiMshSegment, ECharacterSet eCharacterSet)
	{
		switch (eCharacterSet)
		{
			case ECharacterSet.Ascii:	nHapiMshSegment.GetCharacterSet(0).Value = "ASCII";		break;
			case ECharacterSet.Latin1:	nHapiMshSegment.GetCharacterSet(0).Value = "8859/1";		break;
			case ECharacterSet.Utf8:	nHapiMshSegment.GetCharacterSet(0).Value = "UNICODE UTF-8";	break;
			default:			throw new ArgumentOutOfRangeException(nameof(eCharacterSet), eCharacterSet, null);
		}
	}

	internal static Encoding GetEncoding(ECharacterSet eCharacterSet)
	{
		switch (eCharacterSet)
		{
			// Unmappable characters are replaced instead of throwing.
			case ECharacterSet.Latin1:	return Encoding.GetEncoding("iso-8859-1", new EncoderReplacementFallback(), new DecoderReplacementFallback());
			// Without a byte-order mark, which a stream writer would put before the MLLP start byte.
			case ECharacterSet.Utf8:	return new UTF8Encoding(false);
			// ASCII is also the fallback for any other enum value.
			default:			return Encoding.ASCII;
		}
	}

	internal static string GetMessageAsString(byte[] messageAsBytes, ECharacterSet eCharacterSet)
	{
		return GetEncoding(eCharacterSet).GetString(messageAsBytes);
	}

	internal static byte[] GetMessageAsBytes(string messageAsString, ECharacterSet eCharacterSet)
	{
		return GetEncoding(eCharacterSet).GetBytes(messageAsString);
	}

	#endregion
}

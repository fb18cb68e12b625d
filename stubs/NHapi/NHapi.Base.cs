// Stand-in for the nHapi HL7 v2 library (NHapi.Base), which is not served here. It holds only the
// types and members that Jalmetor.Connectivity.HL7.V2 calls, written from those callers, and does
// real HL7 v2 pipe encoding and parsing: segments, fields, repetitions, components, subcomponents
// and escape sequences. The v2.5.1 model that Jalmetor.Connectivity.HL7.V2 uses is in NHapi.Model.V251.cs.

using System.Text;

using NHapi.Base.Model;
using NHapi.Model.V251.Message;
using NHapi.Model.V251.Segment;

namespace NHapi.Base
{
	/// <summary>
	/// Thrown by the parser on text that is not an HL7 v2 message.
	/// </summary>
	public class HL7Exception(string message) : Exception(message);
}

namespace NHapi.Base.Model
{
	public interface IStructure;

	public interface IType;

	public interface IGroup : IStructure
	{
		/// <summary>
		/// The first repetition of the named segment or group, created when absent.
		/// </summary>
		IStructure GetStructure(string name);
	}

	public interface IMessage : IGroup;

	/// <summary>
	/// One value of a field repetition: a leaf holds text, otherwise the children are its
	/// components (below a field) or subcomponents (below a component).
	/// </summary>
	internal sealed class Node
	{
		internal string? Text;
		internal List<Node>? Children;

		/// <summary>
		/// A primitive read from a composite value gets its first component.
		/// </summary>
		internal string? Leaf => Children is { Count: > 0 } ? Children[0].Leaf : Text;

		internal bool IsEmpty => Children?.All(c => c.IsEmpty) ?? string.IsNullOrEmpty(Text);

		/// <summary>
		/// Component <paramref name="index"/> (0-based), created when absent; a leaf's text becomes
		/// its first component.
		/// </summary>
		internal Node Child(int index)
		{
			if (Children == null)
			{
				Children = [new Node { Text = Text }];
				Text = null;
			}

			while (Children.Count <= index)
			{
				Children.Add(new Node());
			}

			return Children[index];
		}

		internal void Set(string? text)
		{
			Text = text;
			Children = null;
		}
	}

	public abstract class AbstractType : IType
	{
		internal AbstractType(Node node)
		{
			Node = node;
		}

		internal Node Node { get; }
	}

	public abstract class AbstractPrimitive : AbstractType
	{
		internal AbstractPrimitive(Node node) : base(node)
		{
		}

		public string? Value
		{
			get => Node.Leaf;
			set => Node.Set(value);
		}

		public override string? ToString() => Value;
	}

	public abstract class AbstractComposite : AbstractType
	{
		internal AbstractComposite(Node node) : base(node)
		{
		}

		/// <summary>
		/// Component <paramref name="number"/>, counted from 1 as in the standard.
		/// </summary>
		internal Node Component(int number) => Node.Child(number - 1);
	}

	/// <summary>
	/// A field whose type is given by another field (OBX-5 by OBX-2).
	/// </summary>
	public class Varies : AbstractType
	{
		internal Varies(Node node) : base(node)
		{
		}

		public IType Data
		{
			set
			{
				var source = ((AbstractType)value).Node;
				Node.Text = source.Text;
				Node.Children = source.Children;
			}
		}
	}

	public abstract class AbstractSegment : IStructure
	{
		/// <summary>
		/// Field n is at index n - 1; each holds its repetitions.
		/// </summary>
		internal List<List<Node>> Fields { get; } = [];

		/// <summary>
		/// Repetition <paramref name="repetition"/> of field <paramref name="number"/>, created
		/// (with any before it) when absent.
		/// </summary>
		internal Node Field(int number, int repetition = 0)
		{
			while (Fields.Count < number)
			{
				Fields.Add([]);
			}

			var repetitions = Fields[number - 1];
			while (repetitions.Count <= repetition)
			{
				repetitions.Add(new Node());
			}

			return repetitions[repetition];
		}

		internal int Repetitions(int number) => number <= Fields.Count ? Fields[number - 1].Count : 0;
	}

	/// <summary>
	/// Segments and groups in their order in the message; each slot keeps its repetitions.
	/// </summary>
	public abstract class AbstractGroup : IGroup
	{
		internal sealed class Slot(string name, Func<IStructure> create, bool repeating)
		{
			internal string Name { get; } = name;
			internal Func<IStructure> Create { get; } = create;
			internal bool Repeating { get; } = repeating;
			internal List<IStructure> Repetitions { get; } = [];
		}

		internal List<Slot> Slots { get; } = [];

		internal void Add(string name, Func<IStructure> create, bool repeating = false) => Slots.Add(new Slot(name, create, repeating));

		public IStructure GetStructure(string name) => GetStructure(name, 0);

		internal IStructure GetStructure(string name, int repetition)
		{
			var slot = Find(name);
			while (slot.Repetitions.Count <= repetition)
			{
				slot.Repetitions.Add(slot.Create());
			}

			return slot.Repetitions[repetition];
		}

		internal IStructure AddRepetition(string name)
		{
			var slot = Find(name);
			var structure = slot.Create();
			slot.Repetitions.Add(structure);
			return structure;
		}

		internal int Repetitions(string name) => Find(name).Repetitions.Count;

		private Slot Find(string name) => Slots.FirstOrDefault(s => s.Name == name) ?? throw new HL7Exception($"{name} is not a part of {GetType().Name}");
	}

	public abstract class AbstractMessage : AbstractGroup, IMessage;

	/// <summary>
	/// A message of a type that is not modelled: only its MSH is kept.
	/// </summary>
	internal sealed class GenericMessage : AbstractMessage
	{
		internal GenericMessage()
		{
			Add("MSH", () => new MSH());
		}
	}
}

namespace NHapi.Base.Parser
{
	public abstract class ParserBase
	{
		public abstract string Encode(IMessage message);
	}

	/// <summary>
	/// The HL7 v2 "pipe" (ER7) syntax: one segment a line ended by a carriage return, fields
	/// separated by MSH-1, and the component, repetition, escape and subcomponent characters of
	/// MSH-2.
	/// </summary>
	public class PipeParser : ParserBase
	{
		private readonly record struct Delimiters(char Field, char Component, char Repetition, char Escape, char Subcomponent)
		{
			internal char[] All => [Field, Component, Repetition, Escape, Subcomponent];
		}

		/// <summary>
		/// Reads a message into the class that MSH-9 names (its message structure, else code and
		/// trigger event; every ACK is an ACK). Throws HL7Exception on text that is not HL7 v2.
		/// </summary>
		public IMessage Parse(string message, string version)
		{
			var lines = message.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
			if (lines.Length == 0 || !lines[0].StartsWith("MSH", StringComparison.Ordinal) || lines[0].Length < 8 || (lines[0].Length > 8 && lines[0][8] != lines[0][3]))
			{
				throw new HL7Exception("The text does not start with an MSH segment and its delimiters.");
			}

			var header = lines[0];
			var delimiters = new Delimiters(header[3], header[4], header[5], header[6], header[7]);
			if (delimiters.All.Distinct().Count() != 5 || delimiters.All.Any(char.IsLetterOrDigit))
			{
				throw new HL7Exception("The MSH segment does not declare five distinct delimiters.");
			}

			foreach (string line in lines)
			{
				if (line.Length < 3 || !line[..3].All(c => char.IsAsciiLetterUpper(c) || char.IsAsciiDigit(c)) || (line.Length > 3 && line[3] != delimiters.Field))
				{
					throw new HL7Exception($"\"{line[..Math.Min(line.Length, 20)]}\" is not an HL7 segment.");
				}
			}

			var msh = new MSH();
			ParseSegment(msh, header, delimiters);
			string? code = msh.MessageType.MessageCode.Value;
			string? structure = msh.MessageType.MessageStructure.Value ?? $"{code}_{msh.MessageType.TriggerEvent.Value}";
			AbstractMessage result = code == "ACK"
				? new ACK()
				: structure switch
				{
					"ORM_O01" => new ORM_O01(),
					"MDM_T02" => new MDM_T02(),
					_ => new GenericMessage()
				};

			var known = new HashSet<string>();
			CollectSegmentNames(result, known);
			int index = 0;
			ParseGroup(result, lines, ref index, delimiters, known, isRoot: true);
			return result;
		}

		/// <summary>
		/// Writes the message with the delimiters of its MSH-1 and MSH-2; segments without content
		/// are left out, and empty fields and components at the end are trimmed.
		/// </summary>
		public override string Encode(IMessage message)
		{
			var msh = (MSH)message.GetStructure("MSH");
			string field = msh.FieldSeparator.Value ?? "|";
			string encodingCharacters = msh.EncodingCharacters.Value ?? "^~\\&";
			var delimiters = new Delimiters(field[0], encodingCharacters[0], encodingCharacters[1], encodingCharacters[2], encodingCharacters[3]);
			var builder = new StringBuilder();
			EncodeGroup(builder, (AbstractGroup)message, delimiters);
			return builder.ToString();
		}

		private static void CollectSegmentNames(AbstractGroup group, HashSet<string> names)
		{
			foreach (var slot in group.Slots)
			{
				if (slot.Create() is AbstractGroup child)
				{
					CollectSegmentNames(child, names);
				}
				else
				{
					names.Add(slot.Name);
				}
			}
		}

		private static string FirstSegmentName(AbstractGroup.Slot slot) =>
			slot.Create() is AbstractGroup group ? FirstSegmentName(group.Slots[0]) : slot.Name;

		/// <summary>
		/// Puts each segment into the first slot, at or after the current one, that starts with
		/// its name; a slot that does not repeat takes one. A segment that this group cannot take
		/// goes back to the enclosing group; segments that the message does not model are skipped.
		/// </summary>
		private static void ParseGroup(AbstractGroup group, string[] lines, ref int index, Delimiters delimiters, HashSet<string> known, bool isRoot)
		{
			int position = 0;
			while (index < lines.Length)
			{
				string name = lines[index][..3];
				var slot = group.Slots.Skip(position).FirstOrDefault(s => FirstSegmentName(s) == name && (s.Repeating || s.Repetitions.Count == 0));
				if (slot == null)
				{
					if (!isRoot && known.Contains(name))
					{
						return;
					}

					index++;
					continue;
				}

				position = group.Slots.IndexOf(slot);
				var structure = slot.Create();
				slot.Repetitions.Add(structure);
				if (structure is AbstractGroup child)
				{
					ParseGroup(child, lines, ref index, delimiters, known, isRoot: false);
				}
				else
				{
					ParseSegment((AbstractSegment)structure, lines[index], delimiters);
					index++;
				}
			}
		}

		private static void ParseSegment(AbstractSegment segment, string line, Delimiters delimiters)
		{
			var values = line.Split(delimiters.Field);
			bool isHeader = values[0] == "MSH";
			if (isHeader)
			{
				// MSH-1 is the field separator itself and MSH-2 the encoding characters, neither
				// of which is split or unescaped.
				segment.Field(1).Set(delimiters.Field.ToString());
				segment.Field(2).Set(values[1]);
			}

			for (int i = isHeader ? 2 : 1; i < values.Length; i++)
			{
				if (values[i].Length == 0)
				{
					continue;
				}

				int number = isHeader ? i + 1 : i;
				var repetitions = values[i].Split(delimiters.Repetition);
				for (int repetition = 0; repetition < repetitions.Length; repetition++)
				{
					var node = segment.Field(number, repetition);
					var components = repetitions[repetition].Split(delimiters.Component);
					if (components.Length == 1)
					{
						ParseComponent(node, components[0], delimiters);
						continue;
					}

					for (int c = 0; c < components.Length; c++)
					{
						ParseComponent(node.Child(c), components[c], delimiters);
					}
				}
			}
		}

		private static void ParseComponent(Node node, string text, Delimiters delimiters)
		{
			var subcomponents = text.Split(delimiters.Subcomponent);
			if (subcomponents.Length == 1)
			{
				node.Set(Unescape(text, delimiters));
				return;
			}

			for (int s = 0; s < subcomponents.Length; s++)
			{
				node.Child(s).Set(Unescape(subcomponents[s], delimiters));
			}
		}

		private static void EncodeGroup(StringBuilder builder, AbstractGroup group, Delimiters delimiters)
		{
			foreach (var slot in group.Slots)
			{
				foreach (var structure in slot.Repetitions)
				{
					if (structure is AbstractGroup child)
					{
						EncodeGroup(builder, child, delimiters);
					}
					else
					{
						EncodeSegment(builder, slot.Name, (AbstractSegment)structure, delimiters);
					}
				}
			}
		}

		private static void EncodeSegment(StringBuilder builder, string name, AbstractSegment segment, Delimiters delimiters)
		{
			bool isHeader = name == "MSH";
			int first = isHeader ? 3 : 1;
			int last = segment.Fields.FindLastIndex(f => f.Any(r => !r.IsEmpty)) + 1;
			if (!isHeader && last < first)
			{
				return;
			}

			builder.Append(name);
			if (isHeader)
			{
				builder.Append(delimiters.Field).Append(delimiters.Component).Append(delimiters.Repetition).Append(delimiters.Escape).Append(delimiters.Subcomponent);
			}

			for (int number = first; number <= last; number++)
			{
				builder.Append(delimiters.Field);
				var repetitions = segment.Fields[number - 1];
				int lastRepetition = repetitions.FindLastIndex(r => !r.IsEmpty);
				for (int repetition = 0; repetition <= lastRepetition; repetition++)
				{
					if (repetition > 0)
					{
						builder.Append(delimiters.Repetition);
					}

					EncodeNode(builder, repetitions[repetition], delimiters, delimiters.Component);
				}
			}

			builder.Append('\r');
		}

		private static void EncodeNode(StringBuilder builder, Node node, Delimiters delimiters, char separator)
		{
			if (node.Children == null)
			{
				Escape(builder, node.Text, delimiters);
				return;
			}

			int last = node.Children.FindLastIndex(c => !c.IsEmpty);
			for (int i = 0; i <= last; i++)
			{
				if (i > 0)
				{
					builder.Append(separator);
				}

				if (separator == delimiters.Component)
				{
					EncodeNode(builder, node.Children[i], delimiters, delimiters.Subcomponent);
				}
				else
				{
					Escape(builder, node.Children[i].Leaf, delimiters);
				}
			}
		}

		private static void Escape(StringBuilder builder, string? text, Delimiters delimiters)
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}

			if (text.AsSpan().IndexOfAny(delimiters.All) < 0)
			{
				builder.Append(text);
				return;
			}

			foreach (char c in text)
			{
				char? code = c == delimiters.Field ? 'F'
					: c == delimiters.Component ? 'S'
					: c == delimiters.Subcomponent ? 'T'
					: c == delimiters.Repetition ? 'R'
					: c == delimiters.Escape ? 'E'
					: null;
				if (code == null)
				{
					builder.Append(c);
				}
				else
				{
					builder.Append(delimiters.Escape).Append(code.Value).Append(delimiters.Escape);
				}
			}
		}

		/// <summary>
		/// Empty text is no value (null). Escape sequences other than the five delimiters are kept
		/// as they are.
		/// </summary>
		private static string? Unescape(string text, Delimiters delimiters)
		{
			if (text.Length == 0)
			{
				return null;
			}

			if (text.IndexOf(delimiters.Escape) < 0)
			{
				return text;
			}

			var builder = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				int end = text[i] == delimiters.Escape ? text.IndexOf(delimiters.Escape, i + 1) : -1;
				char? value = end == i + 2 ? text[i + 1] switch
				{
					'F' => delimiters.Field,
					'S' => delimiters.Component,
					'T' => delimiters.Subcomponent,
					'R' => delimiters.Repetition,
					'E' => delimiters.Escape,
					_ => null
				} : null;
				if (value == null)
				{
					builder.Append(text[i]);
				}
				else
				{
					builder.Append(value.Value);
					i = end;
				}
			}

			return builder.ToString();
		}
	}
}

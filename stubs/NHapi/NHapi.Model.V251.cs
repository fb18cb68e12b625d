// Stand-in for the HL7 v2.5.1 model of the nHapi library (NHapi.Model.V251), which is not served
// here: only the datatypes, segments, groups and messages, and of them only the components and
// fields, that Jalmetor.Connectivity.HL7.V2 calls. Numbers are the component and field numbers of
// the standard. Encoding and parsing are in NHapi.Base.cs.

using System.Globalization;

using NHapi.Base.Model;
using NHapi.Model.V251.Datatype;
using NHapi.Model.V251.Group;
using NHapi.Model.V251.Segment;

namespace NHapi.Model.V251.Datatype
{
	public class ST : AbstractPrimitive { internal ST(Node node) : base(node) { } }

	public class ID : AbstractPrimitive { internal ID(Node node) : base(node) { } }

	public class IS : AbstractPrimitive { internal IS(Node node) : base(node) { } }

	public class SI : AbstractPrimitive { internal SI(Node node) : base(node) { } }

	public class TX : AbstractPrimitive { internal TX(Node node) : base(node) { } }

	/// <summary>
	/// Date and time, YYYY[MM[DD[HH[MM[SS]]]]].
	/// </summary>
	public class DTM : AbstractPrimitive
	{
		internal DTM(Node node) : base(node) { }

		public void SetLongDate(DateTime value) => Value = value.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture);

		public void SetLongDateWithSecond(DateTime value) => Value = value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
	}

	public class TS : AbstractComposite
	{
		internal TS(Node node) : base(node) { }
		public DTM Time => new(Component(1));
	}

	public class HD : AbstractComposite
	{
		internal HD(Node node) : base(node) { }
		public IS NamespaceID => new(Component(1));
	}

	public class CE : AbstractComposite
	{
		internal CE(Node node) : base(node) { }
		public ST Identifier => new(Component(1));
		public ST Text => new(Component(2));
		public ID NameOfCodingSystem => new(Component(3));
	}

	public class CX : AbstractComposite
	{
		internal CX(Node node) : base(node) { }
		public ST IDNumber => new(Component(1));
		public HD AssigningAuthority => new(Component(4));
	}

	public class EI : AbstractComposite
	{
		internal EI(Node node) : base(node) { }
		public ST EntityIdentifier => new(Component(1));
		public IS NamespaceID => new(Component(2));
	}

	public class FN : AbstractComposite
	{
		internal FN(Node node) : base(node) { }
		public ST Surname => new(Component(1));
	}

	public class XPN : AbstractComposite
	{
		internal XPN(Node node) : base(node) { }
		public FN FamilyName => new(Component(1));
		public ST GivenName => new(Component(2));
	}

	public class MSG : AbstractComposite
	{
		internal MSG(Node node) : base(node) { }
		public ID MessageCode => new(Component(1));
		public ID TriggerEvent => new(Component(2));
		public ID MessageStructure => new(Component(3));
	}

	public class PT : AbstractComposite
	{
		internal PT(Node node) : base(node) { }
		public ID ProcessingID => new(Component(1));
	}

	public class VID : AbstractComposite
	{
		internal VID(Node node) : base(node) { }
		public ID VersionID => new(Component(1));
	}

	/// <summary>
	/// Encapsulated data; component 1 (source application) stays empty.
	/// </summary>
	public class ED : AbstractComposite
	{
		/// <summary>
		/// The message argument is ignored in this stub and the composite gets a detached node. In
		/// nHapi the datatype is created for that message.
		/// </summary>
		public ED(IMessage message) : base(new Node()) { }
		public ID TypeOfData => new(Component(2));
		public ID DataSubtype => new(Component(3));
		public ID Encoding => new(Component(4));
		public TX Data => new(Component(5));
	}
}

namespace NHapi.Model.V251.Segment
{
	public class MSH : AbstractSegment
	{
		public ST FieldSeparator => new(Field(1));
		public ST EncodingCharacters => new(Field(2));
		public HD SendingApplication => new(Field(3));
		public HD SendingFacility => new(Field(4));
		public HD ReceivingApplication => new(Field(5));
		public HD ReceivingFacility => new(Field(6));
		public TS DateTimeOfMessage => new(Field(7));
		public MSG MessageType => new(Field(9));
		public ST MessageControlID => new(Field(10));
		public PT ProcessingID => new(Field(11));
		public VID VersionID => new(Field(12));
		public ID GetCharacterSet(int rep) => new(Field(18, rep));
		public int CharacterSetRepetitionsUsed => Repetitions(18);
	}

	public class MSA : AbstractSegment
	{
		public ID AcknowledgmentCode => new(Field(1));
		public ST MessageControlID => new(Field(2));
		public ST TextMessage => new(Field(3));
	}

	public class EVN : AbstractSegment
	{
		public ID EventTypeCode => new(Field(1));
		public TS RecordedDateTime => new(Field(2));
	}

	public class PID : AbstractSegment
	{
		public CX GetPatientIdentifierList(int rep) => new(Field(3, rep));
		public int PatientIdentifierListRepetitionsUsed => Repetitions(3);
		public XPN GetPatientName(int rep) => new(Field(5, rep));
		public int PatientNameRepetitionsUsed => Repetitions(5);
		public TS DateTimeOfBirth => new(Field(7));
		public IS AdministrativeSex => new(Field(8));
	}

	public class PV1 : AbstractSegment
	{
		public IS PatientClass => new(Field(2));
	}

	public class ORC : AbstractSegment
	{
		public ID OrderControl => new(Field(1));
		public EI PlacerOrderNumber => new(Field(2));
		public EI FillerOrderNumber => new(Field(3));
	}

	public class OBR : AbstractSegment
	{
		public EI PlacerOrderNumber => new(Field(2));
		public EI FillerOrderNumber => new(Field(3));
		public CE UniversalServiceIdentifier => new(Field(4));
		public TS RequestedDateTime => new(Field(6));
		public TS ObservationDateTime => new(Field(7));
	}

	public class TXA : AbstractSegment
	{
		public SI SetIDTXA => new(Field(1));
		public IS DocumentType => new(Field(2));
		public ID DocumentContentPresentation => new(Field(3));
		public TS TranscriptionDateTime => new(Field(7));
		public EI UniqueDocumentNumber => new(Field(12));
		public ID DocumentCompletionStatus => new(Field(17));
	}

	public class OBX : AbstractSegment
	{
		public ID ValueType => new(Field(2));
		public CE ObservationIdentifier => new(Field(3));
		public Varies GetObservationValue(int rep) => new(Field(5, rep));
		public ID ObservationResultStatus => new(Field(11));
	}
}

namespace NHapi.Model.V251.Group
{
	public class ORM_O01_PATIENT : AbstractGroup
	{
		internal ORM_O01_PATIENT() => Add("PID", () => new PID());
		public PID PID => (PID)GetStructure("PID");
	}

	public class ORM_O01_ORDER : AbstractGroup
	{
		internal ORM_O01_ORDER()
		{
			Add("ORC", () => new ORC());
			Add("ORDER_DETAIL", () => new ORM_O01_ORDER_DETAIL());
		}

		public ORC ORC => (ORC)GetStructure("ORC");
		public ORM_O01_ORDER_DETAIL ORDER_DETAIL => (ORM_O01_ORDER_DETAIL)GetStructure("ORDER_DETAIL");
	}

	public class ORM_O01_ORDER_DETAIL : AbstractGroup
	{
		internal ORM_O01_ORDER_DETAIL() => Add("OBR", () => new OBR());
		public OBR OBR => (OBR)GetStructure("OBR");
	}

	public class MDM_T02_COMMON_ORDER : AbstractGroup
	{
		internal MDM_T02_COMMON_ORDER()
		{
			Add("ORC", () => new ORC());
			Add("OBR", () => new OBR());
		}

		public ORC ORC => (ORC)GetStructure("ORC");
		public OBR OBR => (OBR)GetStructure("OBR");
	}

	public class MDM_T02_OBSERVATION : AbstractGroup
	{
		internal MDM_T02_OBSERVATION() => Add("OBX", () => new OBX());
		public OBX OBX => (OBX)GetStructure("OBX");
	}
}

namespace NHapi.Model.V251.Message
{
	public class ACK : AbstractMessage
	{
		public ACK()
		{
			Add("MSH", () => new MSH());
			Add("MSA", () => new MSA());
		}

		public MSH MSH => (MSH)GetStructure("MSH");
		public MSA MSA => (MSA)GetStructure("MSA");
	}

	public class ORM_O01 : AbstractMessage
	{
		/// <summary>
		/// This constructor is internal in this stub. In nHapi the message constructors are public,
		/// so callers can create an order message with new.
		/// </summary>
		internal ORM_O01()
		{
			Add("MSH", () => new MSH());
			Add("PATIENT", () => new ORM_O01_PATIENT());
			Add("ORDER", () => new ORM_O01_ORDER(), repeating: true);
		}

		public MSH MSH => (MSH)GetStructure("MSH");
		public ORM_O01_PATIENT PATIENT => (ORM_O01_PATIENT)GetStructure("PATIENT");
		public int ORDERRepetitionsUsed => Repetitions("ORDER");
		public ORM_O01_ORDER GetORDER(int rep) => (ORM_O01_ORDER)GetStructure("ORDER", rep);
	}

	/// <summary>
	/// Order on the wire: MSH EVN PID PV1 {ORC OBR} TXA {OBX}.
	/// </summary>
	public class MDM_T02 : AbstractMessage
	{
		public MDM_T02()
		{
			Add("MSH", () => new MSH());
			Add("EVN", () => new EVN());
			Add("PID", () => new PID());
			Add("PV1", () => new PV1());
			Add("COMMON_ORDER", () => new MDM_T02_COMMON_ORDER(), repeating: true);
			Add("TXA", () => new TXA());
			Add("OBSERVATION", () => new MDM_T02_OBSERVATION(), repeating: true);
		}

		public MSH MSH => (MSH)GetStructure("MSH");
		public EVN EVN => (EVN)GetStructure("EVN");
		public PID PID => (PID)GetStructure("PID");
		public PV1 PV1 => (PV1)GetStructure("PV1");
		public TXA TXA => (TXA)GetStructure("TXA");
		public MDM_T02_COMMON_ORDER AddCOMMON_ORDER() => (MDM_T02_COMMON_ORDER)AddRepetition("COMMON_ORDER");
		public MDM_T02_OBSERVATION AddOBSERVATION() => (MDM_T02_OBSERVATION)AddRepetition("OBSERVATION");
	}
}

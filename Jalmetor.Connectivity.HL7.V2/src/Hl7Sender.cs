/*
 * Bundles the sender configuration and the message-file store with an MdmSender built around this
 * instance; callers set ConfigurationItems before sending through Mdm.
 */
using Jalmetor.Connectivity.HL7.V2.MDM;

namespace Jalmetor.Connectivity.HL7.V2;

internal class Hl7Sender
{
	#region Properties/Indexers/Events

	internal Hl7SenderConfigurationItems	ConfigurationItems	{ get; set; }
	internal MdmSender			Mdm			{ get; }
	internal MessageFiles			MessageFiles		{ get; set; }

	#endregion

	#region Constructors

	public Hl7Sender()
	{
		ConfigurationItems	= new Hl7SenderConfigurationItems();
		Mdm			= new MdmSender(this);
		MessageFiles		= new MessageFiles();
	}

	#endregion
}

using System;
using System.Collections.Generic;
using System.IO;
using Jalmetor.Connectivity.HL7.V2.Extensions;
using NHapi.Base.Parser;
// ORM_O01 = New order message to inform an Observation Producing System about
//           common/application information about a patient and one or
//           several application orders.
using NHapi.Model.V251.Message;
using NHapi.Model.V251.Group;
using NHapi.Model.V251.Segment;
using NHapi.Model.V251.Datatype;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.Connectivity.HL7.V2.ORM;

/// <summary>
/// Turns one HL7 v2.5.1 text message into the orders that passed validation. Only ORM_O01 is
/// accepted; any other message type gives an empty list and isValid false.
/// </summary>
internal static class OrmParser
{
    /// <summary>
    /// Parses a string containing the content of an ORM message.<br />
    /// Audits ORM_O01 HL7 message for valid content<br />
    /// </summary>
    public static List<OrmItem> ParseMessage(
        DateTime messageReceived,
        string messageAsString,
        out bool isValid,
        out string problemDescription)
    {
        var ormItems = new List<OrmItem>();
        isValid = false;
        problemDescription = string.Empty;

        // NHapi's "PipeParser" object will be used to read the content of
        // the ORM_O01 message.
        var parser = new PipeParser();
        // The version string makes the parser read the message with the 2.5.1 model, so the type
        // check below matches the V251 ORM_O01 class. Parse errors are not caught here and reach
        // the caller.
        var parsedMessage = parser.Parse(messageAsString, "2.5.1");
        if (parsedMessage is ORM_O01 nHapiOrmMessage)
        {
            // Create already returns an empty list when the PID or an order group cannot be read,
            // so a count of zero covers both "no orders" and "broken message".
            var orderItems = OrmItem.Create(messageReceived, nHapiOrmMessage);
            if (orderItems.Count == 0)
            {
                Logger.Error("Incoming HL7 ORM message does not contain any order or is not correct.");
                return ormItems;
            }

            foreach (var orderItem in orderItems)
            {
                // problemDescription is overwritten by each call, so after the loop it holds the
                // text from the last order checked. That is an empty string if the last order was
                // valid.
                if (orderItem.IsValid(out problemDescription))
                {
                    Logger.Info("Valid order in incoming HL7 ORM message.");
                    ormItems.Add(orderItem);
                    // isValid is true as soon as at least one order passes, even if other orders
                    // in the same message were dropped.
                    isValid = true;
                    continue;
                }
                
                Logger.Error( "Invalid order in incoming HL7 ORM message. " + problemDescription );
            }

            return ormItems;
        }
        
        Logger.Info("OrmParser: Message was not ORM_O01, discarding.");
        return ormItems;
    }
}

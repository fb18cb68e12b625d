/*
 * Copies the identifier, coding-system name and text of an NHapi CE into plain strings and formats
 * them for output. Create logs a warning for each missing component and substitutes an empty
 * string, so a freshly created element has no null property. ToString with no argument anonymizes
 * every value.
 */
using Jalmetor.Connectivity.HL7.V2.Extensions;
using Jalmetor.NovaScope.Logging;
using NHapi.Model.V251.Datatype;

namespace Jalmetor.Connectivity.HL7.V2.DataTypes;

internal class CodedElement
{
    public CodedElement()
    {
        Identifier = string.Empty;
        NameOfCodingSystem = string.Empty;
        Text = string.Empty;
    }

    internal string Identifier { get; set; }

    internal string NameOfCodingSystem { get; set; }

    internal string Text { get; set; }
    

    /// <summary>
    /// Null components are logged but tolerated. A component that is present but has a null Value
    /// also becomes an empty string, with no warning.
    /// </summary>
    internal static CodedElement Create(CE nHapiCe)
    {
        var identifier = nHapiCe.Identifier;
        if (identifier == null)
        {
            Logger.Warn("Identifier was null");
        }

        var nameOfCodingSystem = nHapiCe.NameOfCodingSystem;
        if (nameOfCodingSystem == null)
        {
            Logger.Warn("NameOfCodingSystem was null");
        }

        var text = nHapiCe.Text;
        if (text == null)
        {
            Logger.Warn("text was null");
        }
        
        return new CodedElement
        {
            Identifier = identifier?.Value ?? string.Empty,
            NameOfCodingSystem = nameOfCodingSystem?.Value ?? string.Empty,
            Text = text?.Value ?? string.Empty
        };
    }

    /// <summary>
    /// Defaults to performAnonymization true, so callers must ask explicitly for unmasked text.
    /// </summary>
    public override string ToString()
    {
        return ToString(performAnonymization: true);
    }

    internal string ToString(bool performAnonymization)
    {
        return
            $"{Identifier.ToAnonymizedString(performAnonymization)} (identifier), " +
            $"{NameOfCodingSystem.ToAnonymizedString(performAnonymization)} (name of coding system), " +
            $"{Text.ToAnonymizedString(performAnonymization)} (Text)";
    }

}

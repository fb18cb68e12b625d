using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.Printing;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings.SettingsFiles;

// ReSharper disable once CheckNamespace

namespace Jalmetor.NovaScope.Settings;

/// <summary>
///     The settings for the printer
/// </summary>
public class PrinterSettings : SettingsBase, ISettings
{
    /// <summary>
    /// Attribute names form the saved XML format; renaming one drops the stored value on the next
    /// load.
    /// </summary>
    private const string SelectedPrinterXAttributeName = "SelectedPrinter";
    private const string PaperKindXAttributeName = "PaperKind";
    private const string OrientationXAttributeName = "Orientation";
    private const string AdditionalPrintCommentsXAttributeName = "AdditionalPrintComments";
    private const string DirectModeXAttributeName = "DirectMode";
    private const string ValidatedXAttributeName = "Validated";

    private string additionalPrintComments;
    private string directMode;
    private PageOrientation pageOrientation;
    private PaperKind paperKind;
    private string selectedPrinter;
    private string validated;

    /// <summary>
    ///     Initialises a new instance of the <see cref="PrinterSettings" /> class.
    /// </summary>
    /// <param name="name">The name that will identify the settings</param>
    /// <param name="settingType">The setting type the setting will use to load/save</param>
    /// <param name="profileSpecific">True if the settings is profile specific, false if it is user specific</param>
    /// <param name="supportedApps">The app(s) that are supported by this setting</param>
    public PrinterSettings(
        string name,
        ESettingsType settingType,
        bool profileSpecific,
        Collection<EApplication> supportedApps)
        : base(name, settingType, profileSpecific, supportedApps)
    {
        // Defaults are A4 landscape with no printer chosen; ParseSettingsNode falls back to the
        // same values for missing attributes.
        selectedPrinter = string.Empty;
        paperKind = PaperKind.A4;
        pageOrientation = PageOrientation.Landscape;
        additionalPrintComments = string.Empty;
        directMode = string.Empty;
        validated = string.Empty;
    }

    /// <summary>
    ///     Initialises a new instance of the <see cref="PrinterSettings" /> class.
    /// </summary>
    /// <param name="other">The settings to copy from</param>
    // ReSharper disable once ConvertToPrimaryConstructor
    public PrinterSettings(PrinterSettings other)
        : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
    {
        CopyFrom(other);
    }

    /// <summary>
    ///     Gets or sets the printer
    /// </summary>
    public string SelectedPrinter
    {
        get => selectedPrinter;
        set
        {
            if (CheckEditable())
            {
                selectedPrinter = value;
            }
        }
    }

    /// <summary>
    ///     Gets or sets the paper kind to use when printing
    /// </summary>
    public PaperKind PaperKind
    {
        get => paperKind;
        set
        {
            if (CheckEditable())
            {
                paperKind = value;
            }
        }
    }

    /// <summary>
    ///     Gets or sets a value indicating whether the format should be portrait or landscape
    /// </summary>
    public PageOrientation PageOrientation
    {
        get => pageOrientation;
        set
        {
            if (CheckEditable())
            {
                pageOrientation = value;
            }
        }
    }

    /// <summary>
    ///     Gets or sets the optional print comments that should be printed on all print reports
    /// </summary>
    public string AdditionalPrintComments
    {
        get => additionalPrintComments;
        set
        {
            if (CheckEditable())
            {
                additionalPrintComments = value;
            }
        }
    }

    /// <summary>
    ///     Gets or sets the direct mode that should be shown on all printouts
    /// </summary>
    public string DirectMode
    {
        get => directMode;
        set
        {
            if (CheckEditable())
            {
                directMode = value;
            }
        }
    }

    /// <summary>
    ///     Gets or sets an explanation of how the reading has been validated
    /// </summary>
    public string Validated
    {
        get => validated;
        set
        {
            if (CheckEditable())
            {
                validated = value;
            }
        }
    }

    /// <summary>
    ///     Creates a settings node, that is an <see cref="XElement" />
    /// </summary>
    /// <param name="settingsToStore">Defines that setting to store</param>
    /// <returns>The created <see cref="XElement" />, or null on failure</returns>
    public XElement? CreateSettingsNode(ESettingsType settingsToStore)
    {
        XElement? result = null;

        // Only the settings whose type matches the requested store are written; otherwise null is
        // returned.
        if (settingsToStore == SettingType)
        {
            result = new(Name);
            result.Add(new XAttribute(SelectedPrinterXAttributeName, SelectedPrinter));
            // Enums are written by their name, which is what ParseEnum reads back on load.
            result.Add(new XAttribute(PaperKindXAttributeName, PaperKind));
            result.Add(new XAttribute(OrientationXAttributeName, PageOrientation));
            result.Add(new XAttribute(AdditionalPrintCommentsXAttributeName, AdditionalPrintComments));
            result.Add(new XAttribute(DirectModeXAttributeName, DirectMode));
            result.Add(new XAttribute(ValidatedXAttributeName, Validated));
        }

        return result;
    }

    /// <summary>
    ///     Parses the settings from the setting root node
    /// </summary>
    /// <param name="settingsRootNode">The root node that contains the specific settings node</param>
    public void ParseSettingsNode(XElement? settingsRootNode)
    {
        // CheckEditable marks the object changed, so loading sets HasChanges even if every value
        // matches.
        if (CheckEditable())
        {
            settingsRootNode = settingsRootNode?.Element(Name);
            // A missing element keeps the current values instead of resetting them to defaults.
            if (settingsRootNode != null)
            {
                // Each setter calls CheckEditable again; that is harmless here since the object
                // was just confirmed editable.
                SelectedPrinter = settingsRootNode.Attribute(SelectedPrinterXAttributeName).ParseString(string.Empty);
                PaperKind = settingsRootNode.Attribute(PaperKindXAttributeName).ParseEnum(PaperKind.A4);
                PageOrientation = settingsRootNode.Attribute(OrientationXAttributeName).ParseEnum(PageOrientation.Landscape);
                AdditionalPrintComments = settingsRootNode.Attribute(AdditionalPrintCommentsXAttributeName).ParseString(string.Empty);
                DirectMode = settingsRootNode.Attribute(DirectModeXAttributeName).ParseString(string.Empty);
                Validated = settingsRootNode.Attribute(ValidatedXAttributeName).ParseString(string.Empty);
            }
        }
    }

    /// <inheritdoc />
    public override void CopyFrom(SettingsBase settingsToCopy)
    {
        if (settingsToCopy is not PrinterSettings settingsCast)
        {
            Logging.Logger.Error("PrinterSettings.CopyFrom: settingsToCopy was not PrinterSettings");
            throw new ArgumentException("PrinterSettings was not PrinterSettings");
        }

        base.CopyFrom(settingsToCopy);

        // Fields are assigned directly so copying works on a read-only target and does not set the
        // change flag after base.CopyFrom cleared it.
        selectedPrinter = settingsCast.SelectedPrinter;
        paperKind = settingsCast.PaperKind;
        pageOrientation = settingsCast.PageOrientation;
        additionalPrintComments = settingsCast.AdditionalPrintComments;
        directMode = settingsCast.DirectMode;
        validated = settingsCast.Validated;
    }
}

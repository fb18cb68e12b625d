/*
 * Code-behind for a printable HRV results control: it binds its view to an HRVResults object and
 * has a static helper that collects unit entries for eight HRV measures.
 */
using System.Windows.Controls;
using Jalmetor.NovaScope.Model.GAT.Results;
using Jalmetor.NovaScope.Settings.Helpers;
using System.Collections.Generic;

namespace Jalmetor.NovaScope.View.Print.GAT
{
    /// <summary>
    /// Interaction logic for HRVResultsTable.xaml
    /// </summary>
    public partial class HRVResultsTable : UserControl
    {
        public HRVResultsTable(HRVResults templateData)
        {
            InitializeComponent();
            // The whole result object becomes the binding source, so binding paths declared in the
            // XAML resolve against HRVResults members.
            DataContext = templateData;
        }


        /// <summary>
        /// Appends eight entries to the caller's list, in the order of the calls below, without
        /// clearing what is already there; a null list throws on the first Add, and otherwise it
        /// always returns true.
        /// </summary>
        public static bool HRVResultsUnits(List<List<string>> list)
        {
            list.Add(ViewSignalData.AbbreviationToUnits("Very low frequency (VLF)"));
            list.Add(ViewSignalData.AbbreviationToUnits("Low frequency (LF)"));
            list.Add(ViewSignalData.AbbreviationToUnits("High frequency (HF)"));
            list.Add(ViewSignalData.AbbreviationToUnits("Peak"));
            list.Add(ViewSignalData.AbbreviationToUnits("SDNN"));
            list.Add(ViewSignalData.AbbreviationToUnits("RMSDD"));
            list.Add(ViewSignalData.AbbreviationToUnits("HRVI"));
            list.Add(ViewSignalData.AbbreviationToUnits("Baroreceptor Sensitivity (BRS)"));
            return true;
        }

    }
}

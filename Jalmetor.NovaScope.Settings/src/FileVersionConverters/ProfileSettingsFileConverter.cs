/*
 * Brings a stored ProfileSettings.xml up to version 1.12 by running versioned conversion steps in
 * ascending order and then reordering its top-level sections. Each step compares CurrentVersion
 * with its own target. If the file is older, the step applies text replacements and node or
 * attribute updates through helpers inherited from SettingsFileConverter, then records its target
 * with SetCurrentVersion. A file already at or past a step's version skips that step. Several
 * steps match text written by earlier ones, so the call order in ConvertToLatestVersion is part of
 * the contract.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Jalmetor.NovaScope.Settings.FileVersionConverters
{
    /// <summary>
    /// Converter for the profile settings file. Its behaviour comes from the fixed chain of
    /// ConvertToV1_x steps plus a final Sort pass over the converted document.
    /// </summary>
    public class ProfileSettingsFileConverter : SettingsFileConverter
    {
        public ProfileSettingsFileConverter(string path)
            : base(path)
        {
            // Set in the constructor body, which runs after the base constructor has finished, so
            // the base constructor sees whatever FileName held before this assignment.
            FileName = "ProfileSettings.xml";
        }

        /// <summary>
        /// Returns a new empty dictionary on every call, so this converter reports no obsolete
        /// nodes.
        /// </summary>
        public override Dictionary<string, XElement> GetObsoleteNodes()
        {
            return new();
        }
        
        /// <summary>
        /// Runs every step in ascending version order, and each step guards itself on
        /// CurrentVersion. For example, a file at 1.2 falls through 1.0 to 1.2 unchanged and is
        /// converted by 1.3 through 1.12.
        /// </summary>
        public override void ConvertToLatestVersion(Dictionary<string, XElement> nodesToMove)
        {
            // Order matters: later steps search for text produced by earlier ones. For example,
            // 1.3 looks for "dp-dt", which only exists after 1.0 has rewritten "dp_dt".
            ConvertToV1_0(nodesToMove);
            ConvertToV1_1(nodesToMove);
            ConvertToV1_2(nodesToMove);
            ConvertToV1_3(nodesToMove);
            ConvertToV1_4(nodesToMove);
            ConvertToV1_5(nodesToMove);
            ConvertToV1_6(nodesToMove);
            ConvertToV1_7(nodesToMove);
            ConvertToV1_8(nodesToMove);
            ConvertToV1_9(nodesToMove);
            ConvertToV1_10(nodesToMove);
            ConvertToV1_11(nodesToMove);
            ConvertToV1_12(nodesToMove);

            // Sorting runs once, after all conversions, so it sees the final set of sections and
            // ViewSignalData entries.
            Sort();
        }
        
        /// <summary>
        /// Reorders the converted document: ViewSignalDataSettings children are sorted by their
        /// "id" attribute, then the named top-level sections are moved to the end one after
        /// another.
        /// </summary>
        private void Sort()
        {
            SortNode("ViewSignalDataSettings", "id", true);
            
            // The moves are issued in the listed order, NovaScope first and EncryptionSettings
            // last. Each later call places its section after the ones moved before it, so the
            // sequence itself fixes the final section order.
            MoveNodeToEnd(string.Empty, "NovaScope");
            MoveNodeToEnd(string.Empty, "GAT");
            MoveNodeToEnd(string.Empty, "CRT");
            MoveNodeToEnd(string.Empty, "FingerCuffSettings");
            MoveNodeToEnd(string.Empty, "ViewSignalDataSettings");
            MoveNodeToEnd(string.Empty, "MarkerSettings");
            MoveNodeToEnd(string.Empty, "MeasurementSettings");
            MoveNodeToEnd(string.Empty, "EncryptionSettings");
        }

        private void ConvertToV1_0(Dictionary<string, XElement> nodesToMove)
        {
            // System.Version compares Major and then Minor as integers, so 1.10 sorts above 1.9. A
            // two-part Version also sorts below a three-part one with the same Major and Minor
            // (1.0 < 1.0.0).
            var nov1_0 = new System.Version(1, 0);
            
            if (CurrentVersion < nov1_0)
            {
                // Plain text renames from underscore forms to spaced or hyphenated forms. Later
                // steps depend on these results: "dp_dt" becomes "dp-dt" here and "dP/dt" in 1.3.
                ReplaceString("ECG_", "ECG ");
                ReplaceString("dp_dt", "dp-dt");
                ReplaceString("DPTI_SPTI", "DPTI-SPTI");
                ReplaceString("LF_HFRatio", "LF-HFRatio");
                ReplaceString("HRVTI", "HRVI");
                ReplaceString("Beat_Classification", "Beat Classification");
                ReplaceString("Ana_In_", "Ana In ");
                ReplaceString("Resp_", "Resp ");

                // Each entry selects one ViewSignalData element by its shortName. The third
                // argument names the part updated for that entry: ViewSignalData,
                // CurrentValueFormat, GraphRange, AnalogOutput or empty. The shortNames match the
                // names after the renames above, for example "Beat Classification" and "ECG I".
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "maxAortaArea"), "ViewSignalData");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "SDANN"), "ViewSignalData");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "Block"), "ViewSignalData");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "ULF"), "CurrentValueFormat");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "VLF"), "CurrentValueFormat");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "LF"), "CurrentValueFormat");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "LFNorm"), "CurrentValueFormat");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "HF"), "CurrentValueFormat");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "HFNorm"), "CurrentValueFormat");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "TP"), "CurrentValueFormat");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "Beat Classification"), "GraphRange");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "SpO2"), "AnalogOutput");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "HR SpO2"), "AnalogOutput");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "SpO2 Wave"), "AnalogOutput");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "SpO2 Blip"), "AnalogOutput");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "pleth"), string.Empty);
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "ECG I"), "GraphRange");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "ECG II"), "GraphRange");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "ECG III"), "GraphRange");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "ECG aVR"), "GraphRange");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "ECG aVL"), "GraphRange");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "ECG aVF"), "GraphRange");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "ECG C1"), "GraphRange");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "SVI"), "CurrentValueFormat");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "CI"), "CurrentValueFormat");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "Arm"), string.Empty);
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "SYS Arm"), string.Empty);
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "DIA Arm"), string.Empty);
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "MAP Arm"), string.Empty);
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "HR Arm"), string.Empty);
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "InvFinAP"), "AnalogOutput");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "Inv"), "AnalogOutput");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "AvgSys"), "AnalogOutput");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "AvgMap"), "AnalogOutput");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "AvgFin"), "AnalogOutput");

                // The single-argument form addresses a node by dotted path alone, with no
                // attribute selector.
                UpdateNode("GAT");

                UpdateNode("MeasurementSettings.KeepLocalCopy");

                UpdateNode("MeasurementSettings.IdentifierTemplate");

                SetCurrentVersion(nov1_0);
            }
        }
        
        private void ConvertToV1_1(Dictionary<string, XElement> nodesToMove)
        {
            var nov1_1 = new System.Version(1, 1);
            
            if (CurrentVersion < nov1_1)
            {
                // Updates the GATSettings node inside GAT, which 1.0 already updated as a whole.
                UpdateNode("GAT.GATSettings");

                UpdateNode("EncryptionSettings");
            
                SetCurrentVersion(nov1_1);
            }
        }

        private void ConvertToV1_2(Dictionary<string, XElement> nodesToMove)
        {
            var nov1_2 = new System.Version(1, 2);
            
            if (CurrentVersion < nov1_2)
            {
                // The Arm entries updated in 1.0 with an empty third argument are updated again
                // here, this time for AnalogOutput, together with the new Const and Sine entries.
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "Arm"), "AnalogOutput");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "SYS Arm"), "AnalogOutput");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "DIA Arm"), "AnalogOutput");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "MAP Arm"), "AnalogOutput");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "HR Arm"), "AnalogOutput");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "Const"), "AnalogOutput");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "Sine"), "AnalogOutput");
                
                SetCurrentVersion(nov1_2);
            }
        }

        private void ConvertToV1_3(Dictionary<string, XElement> nodesToMove)
        {
            var nov1_3 = new System.Version(1, 3);
            
            if (CurrentVersion < nov1_3)
            {
                // fiAP is still the shortName at this point. 1.8 renames it and 1.9 renames it
                // back, and both Hgt and fiAP are updated again in 1.7.
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "Hgt"), "CurrentValueFormat");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "fiAP"), "CurrentValueFormat");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "physiocalStatus"), "ViewSignalData");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "fiApHcu"), "ViewSignalData");
                
                // Second rename of these three names. They match only the hyphenated forms written
                // by 1.0, so they trace "dp_dt" to "dp-dt" to "dP/dt", "DPTI_SPTI" to "DPTI/SPTI"
                // and "LF_HFRatio" to "LF/HFRatio".
                ReplaceString("dp-dt", "dP/dt");
                ReplaceString("DPTI-SPTI", "DPTI/SPTI");
                ReplaceString("LF-HFRatio", "LF/HFRatio");
                
                SetCurrentVersion(nov1_3);
            }
        }

        private void ConvertToV1_4(Dictionary<string, XElement> nodesToMove)
        {
            var nov1_4 = new System.Version(1, 4);
            
            if (CurrentVersion < nov1_4)
            {
                // Rp and TPRI each get three updates: graph range, value format and analog output.
                // TPRI is renamed to SVRI in 1.12, so the entry is only reachable by this name
                // before that step.
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "BSA"), "AnalogOutput");
                
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "Rp"), "GraphRange");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "Rp"), "CurrentValueFormat");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "Rp"), "AnalogOutput");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "TPRI"), "GraphRange");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "TPRI"), "CurrentValueFormat");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "TPRI"), "AnalogOutput");

                SetCurrentVersion(nov1_4);
            }
        }
        
        private void ConvertToV1_5(Dictionary<string, XElement> nodesToMove)
        {
            var nov1_5 = new System.Version(1, 5);
            
            if (CurrentVersion < nov1_5)
            {
                // physiocalStatus, which 1.3 updated as a ViewSignalData node, now also gets its
                // AnalogOutput part updated.
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "physiocalStatus"), "AnalogOutput");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "beatArtifact"), "ViewSignalData");
                
                SetCurrentVersion(nov1_5);
            }
        }

        private void ConvertToV1_6(Dictionary<string, XElement> nodesToMove)
        {
            var nov1_6 = new System.Version(1, 6);
            
            if (CurrentVersion < nov1_6)
            {
                ReplaceString("ï»¿", string.Empty);
                
                // Writes SpeakerVolume_perc as "100" on CrtProtocolSettings. The 1.7 match text
                // begins with exactly that attribute value, so 1.7 depends on this step having run
                // first.
                UpdateAttribute("CRT.CrtProtocolSettings", "SpeakerVolume_perc", "100");
                
                SetCurrentVersion(nov1_6);
            }
        }

        
        private void ConvertToV1_7(Dictionary<string, XElement> nodesToMove)
        {
            var nov1_7 = new System.Version(1, 7);
            
            if (CurrentVersion < nov1_7)
            {
                // Matched as one literal block, including the CRLF line ends, the six- and
                // four-space indentation and the closing CrtProtocolSettings tag. A file formatted
                // any other way contains no match and keeps its old delays.
                var oldTemplate = "SpeakerVolume_perc=\"100\">\r\n" +
                                  "      <Delay>80</Delay>\r\n" +
                                  "      <Delay>100</Delay>\r\n" +
                                  "      <Delay>140</Delay>\r\n" +
                                  "      <Delay>160</Delay>\r\n" +
                                  "      <Delay>200</Delay>\r\n" +
                                  "      <Delay>240</Delay>\r\n" +
                                  "      <Delay>280</Delay>\r\n" +
                                  "      <Delay>320</Delay>\r\n" +
                                  "    </CrtProtocolSettings>\r\n";
                
                // The delay list changes from eight entries (80, 100, 140, 160, 200, 240, 280,
                // 320) to seven (40, 80, 160, 200, 240, 280, 320). Only the whole block is
                // replaced.
                var newTemplate = "SpeakerVolume_perc=\"100\">\r\n" +
                                  "      <Delay>40</Delay>\r\n" +
                                  "      <Delay>80</Delay>\r\n" +
                                  "      <Delay>160</Delay>\r\n" +
                                  "      <Delay>200</Delay>\r\n" +
                                  "      <Delay>240</Delay>\r\n" +
                                  "      <Delay>280</Delay>\r\n" +
                                  "      <Delay>320</Delay>\r\n" +
                                  "    </CrtProtocolSettings>\r\n";
                
                ReplaceString(oldTemplate, newTemplate);
                // Hgt and fiAP value formats and the BRS analog output are updated after the
                // delay-block text replacement.
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "Hgt"), "CurrentValueFormat");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "fiAP"), "CurrentValueFormat");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "BRS"), "AnalogOutput");
                
                SetCurrentVersion(nov1_7);
            }
        }
        
        private void ConvertToV1_8(Dictionary<string, XElement> nodesToMove)
        {
            var nov1_8 = new System.Version(1, 8);
            
            if (CurrentVersion < nov1_8)
            {
                // The closing quote is part of the match, so "fiAPlvl" or any longer shortName
                // beginning with fiAP is not touched. fiApHcu differs in case and does not match
                // either.
                var templateOldString = "shortName=\"fiAP\"";
                var templateNewString = "shortName=\"fiAPlvl\"";
                
                ReplaceString(templateOldString, templateNewString);

                // ANSAdvanced is updated as a whole, and GAT is updated as a whole again, as it
                // was in 1.0.
                UpdateNode("ANSAdvanced");
                UpdateNode("GAT");
                
                // PAirway is updated with an empty third argument and Pacing for its AnalogOutput
                // part.
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "PAirway"), string.Empty);
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "Pacing"), "AnalogOutput");
                
                SetCurrentVersion(nov1_8);
            }
        }
        
        private void ConvertToV1_9(Dictionary<string, XElement> nodesToMove)
        {
            var nov1_9 = new System.Version(1, 9);
            
            if (CurrentVersion < nov1_9)
            {
                // Reverses the 1.8 rename. A file starting below 1.8 goes "fiAP" to "fiAPlvl" to
                // "fiAP" and ends with its original shortName.
                var templateOldString = "shortName=\"fiAPlvl\"";
                var templateNewString = "shortName=\"fiAP\"";
                
                ReplaceString(templateOldString, templateNewString);
                
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "fiAPLvl"), "CurrentValueFormat");
                
                // The path reaches FourGraphsForReportSettings nested under the NovaScope section.
                UpdateNode("NovaScope.FourGraphsForReportSettings");
                
                SetCurrentVersion(nov1_9);
            }
        }
        
        private void ConvertToV1_10(Dictionary<string, XElement> nodesToMove)
        {
            var nov1_10 = new System.Version(1, 10);
            
            if (CurrentVersion < nov1_10)
            {
                // The fiAP ViewSignalData node is read from LatestFile and not from the file being
                // converted. That one node then replaces the fiApHcu entry in both the waveform
                // graph signals and the numerical values.
                var byAttribute = new ByAttribute("shortName", "fiApHcu");
                var node = GetNode(LatestFile, "NovaScope.WaveformGraphSettings.GraphSettings.Signals.ViewSignalData", new ByAttribute("shortName", "fiAP"), false);
                
                // The same node object is passed to both ReplaceNode calls, and GetNode has to run
                // first so it exists before either replacement.
                ReplaceNode("NovaScope.WaveformGraphSettings.GraphSettings.Signals.ViewSignalData", byAttribute, node);
                ReplaceNode("NovaScope.NumericalValueSettings.ViewSignalData", byAttribute, node);

                // The Valsalva step gains a secondaryInstructions attribute. Anchoring on
                // "armCuffEnable=" makes the match depend on the attributes appearing in exactly
                // this order with single spaces.
                var oldTemplate = "instructions=\"GAT.StepValsalvaInstruction\" " +
                                  "icon=\"/Icons/App.GAT.Valsalva.png\" " +
                                  "armCuffEnable=";
                
                var newTemplate = "instructions=\"GAT.StepValsalvaInstruction\" " +
                                  "icon=\"/Icons/App.GAT.Valsalva.png\" " +
                                  "secondaryInstructions=\"GAT.StepBreatheNormallyInstruction\" " +
                                  "armCuffEnable=";
                
                ReplaceString(oldTemplate, newTemplate);

                // The breathe-normally-before-Valsalva step gains a patientInstructions attribute,
                // inserted between instructions and icon rather than before armCuffEnable.
                oldTemplate = "instructions=\"GAT.StepBreatheNormallyBeforeValsalvaInstruction\" " +
                              "icon=\"/Icons/App.GAT.NormalBreathing.png\" " +
                              "armCuffEnable=";

                newTemplate = "instructions=\"GAT.StepBreatheNormallyBeforeValsalvaInstruction\" " +
                              "patientInstructions=\"GAT.StepBreatheNormallyInstruction\" " +
                              "icon=\"/Icons/App.GAT.NormalBreathing.png\" " +
                              "armCuffEnable=";
                
                ReplaceString(oldTemplate, newTemplate);
                
                SetCurrentVersion(nov1_10);
            }
        }
        
        private void ConvertToV1_11(Dictionary<string, XElement> nodesToMove)
        {
            var nov1_11 = new System.Version(1, 11);
            
            // Advances the version with no content change, so files below 1.11 only have their
            // recorded version raised.
            if (CurrentVersion < nov1_11)
            {
                SetCurrentVersion(nov1_11);
            }
        }
        
        private void ConvertToV1_12(Dictionary<string, XElement> nodesToMove)
        {
            var nov1_12 = new System.Version(1, 12);
            
            if (CurrentVersion < nov1_12)
            {
                // The closing quote stops "TPR" from matching "TPRI". That lets TPRI be renamed
                // separately to SVRI below, instead of becoming "SVRI" by accident or "SVRI" being
                // mangled.
                var oldTemplate = "shortName=\"TPR\"";
                var newTemplate = "shortName=\"SVR\"";
                
                ReplaceString(oldTemplate, newTemplate);
                
                // Full names are renamed with separate literal matches. "Total Peripheral
                // Resistance" is matched with its closing quote, so it does not consume the
                // "Index" variant handled next.
                oldTemplate = "FullName=\"Total Peripheral Resistance\"";
                newTemplate = "FullName=\"Systemic Vascular Resistance\"";
                
                ReplaceString(oldTemplate, newTemplate);
                
                oldTemplate = "shortName=\"TPRI\"";
                newTemplate = "shortName=\"SVRI\"";
                
                ReplaceString(oldTemplate, newTemplate);
                
                oldTemplate = "FullName=\"Total Peripheral Resistance Index\"";
                newTemplate = "FullName=\"Systemic Vascular Resistance Index\"";
                
                ReplaceString(oldTemplate, newTemplate);
                
                // ULF and SDANN, updated in 1.0 for CurrentValueFormat and ViewSignalData, now
                // also get their AnalogOutput part updated.
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "ULF"), "AnalogOutput");
                UpdateNode("ViewSignalDataSettings.ViewSignalData", new ByAttribute("shortName", "SDANN"), "AnalogOutput");
                SetCurrentVersion(nov1_12);
            }
        }
    }
}

/*
 * Defines the contract for measurement file formats: storing a measurement in a directory and
 * returning a string, loading a measurement, and reading patient settings from an XML file.
 */
using Jalmetor.NovaScope.Settings;

namespace Jalmetor.NovaScope.Model
{
    public abstract class FileIOBase
    {
        internal string TargetDirectory { get; set; } = string.Empty;

        public abstract string StoreFile(Measurement measurement, string targetDirectory);

        public abstract Measurement LoadFile(string xmlFile);

        public abstract PatientSettings ReadPatientData(string xmlFile);
    }
}

/*
 * Converts patient details between a ModelFlowAPI.SPatient struct and settable properties, mapping
 * the struct's integer gender to EGender.
 */
namespace Jalmetor.Algorithms.ModelFlow
{
  public class Patient
  {
    private ModelFlowAPI.SPatient patient;

    public Patient()
    {
    }

    internal Patient(ModelFlowAPI.SPatient patient)
      : this()
    {
      FromStruct(patient);
    }

    public EGender Gender { get; set; }
    public int Age_years { get; set; }
    public int Weight_kg { get; set; }
    public int Length_cm { get; set; }

    /// <summary>
    /// Codes 1 and 2 map to Male and Female; 0 and any other value, such as 7 or -1, map to
    /// Unspecified.
    /// </summary>
    public static EGender IntToEGender(int gender)
    {
      switch (gender)
      {
        case 0:
          return EGender.Unspecified;

        case 1:
          return EGender.Male;

        case 2:
          return EGender.Female;

        default:
          return EGender.Unspecified;
      }
    }

    internal void FromStruct(ModelFlowAPI.SPatient patient)
    {
      this.patient = patient;

      Gender = IntToEGender(this.patient.Gender);
      Age_years = this.patient.Age_years;
      Weight_kg = this.patient.Weight_kg;
      Length_cm = this.patient.Length_cm;
    }

    internal ModelFlowAPI.SPatient ToStruct()
    {
      // An unknown code read in, such as 7, goes back out as the integer of Unspecified, not as 7.
      patient.Gender = (int)Gender;
      patient.Age_years = Age_years;
      patient.Weight_kg = Weight_kg;
      patient.Length_cm = Length_cm;

      return patient;
    }
  }
}

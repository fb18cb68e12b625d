/*
 * Holds a work item's procedure and patient fields, which only subclasses can set, while
 * subclasses also supply the identifier and an optionally anonymized text form. Derived properties
 * recompute on every read: the yyyyMMdd birth date text becomes a date and a whole-year age, and
 * the sex code becomes an enum.
 */
using System.Globalization;
using Jalmetor.Connectivity.Enums;

namespace Jalmetor.Connectivity;

public abstract class WorkItem
{
    public abstract string WorkItemId { get; }

    public abstract string ToString(bool performAnonymization);

    public string RequestedProcedureId { get; protected set; } = string.Empty;

    public string RequestedProcedureDescription { get; protected set; } = string.Empty;

    public string AccessionNumber { get; protected set; } = string.Empty;

    public string PatientFamilyName { get; protected set; } = string.Empty;

    public string PatientGivenName { get; protected set; } = string.Empty;

    public string PatientId { get; protected set; } = string.Empty;

    public string IssuerOfPatientId { get; protected set; } = string.Empty;

    public string PatientBirthDate { get; protected set; } = string.Empty;

    public string PatientSex { get; protected set; } = string.Empty;

    public DateTime? ScheduledProcedureStepStart { get; protected set; }

    public string PatientFullName => $"{PatientFamilyName}, {PatientGivenName}";

    public DateTime? PatientBirthDateAsDate
    {
        get
        {
            DateTime? result = null;
            // Only an exact eight-digit year-month-day string parses; separators, extra characters
            // or impossible dates leave the result null, and so also the age.
            if (DateTime.TryParseExact(PatientBirthDate, "yyyyMMdd", CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out DateTime date))
            {
                result = date;
            }

            return result;
        }
    }

    public int? PatientAgeInYears
    {
        get
        {
            DateTime? birth = PatientBirthDateAsDate;

            if (birth == null)
            {
                return null;
            }
            else
            {
                DateTime today = DateTime.Now;
                int age = today.Year - birth.Value.Year;
                // Subtracting years alone overcounts before the birthday: someone born on 15 June
                // and checked on 1 March gets the year difference minus one, because the birth
                // date falls after today shifted back that many years.
                if (birth.Value.Date > today.Date.AddYears(-age))
                {
                    age--;
                }

                return age;
            }
        }
    }

    public EPatientSex PatientSexAsSex
    {
        get
        {
            // Codes are trimmed but matched case-sensitively, so " M " gives Male while lowercase
            // "m" or an empty code gives Other.
            return PatientSex.Trim() switch
            {
                "M" => EPatientSex.Male,
                "F" or "V" => EPatientSex.Female,
                _ => EPatientSex.Other
            };
        }
    }

    public DateTime MessageReceived { get; set; }
}

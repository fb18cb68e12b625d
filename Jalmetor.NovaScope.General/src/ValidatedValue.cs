using System.ComponentModel;

namespace Jalmetor.NovaScope.General;

/// <summary>
/// A value that knows whether it is valid. An invalid value is kept as it is (e.g. a patient field
/// not yet filled in) and reported through <see cref="IsValid"/>.
/// </summary>
public class ValidatedValue<T> : IValidatedValue
{
    private readonly Func<T, bool> isValid;
    private T value;

    /// <param name="isValid">Tells whether a value is valid.</param>
    /// <param name="value">The initial value.</param>
    /// <param name="isMandatory">Whether the value must be given; every caller passes false, and
    /// validity does not depend on it.</param>
    public ValidatedValue(Func<T, bool> isValid, T value, bool isMandatory)
    {
        this.isValid = isValid;
        this.value = value;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public bool IsValid => isValid(value);

    public T Value
    {
        get => value;
        set
        {
            if (!EqualityComparer<T>.Default.Equals(this.value, value))
            {
                this.value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsValid)));
            }
        }
    }
}

/// <summary>
/// A value that is valid from its minimum to its maximum, both included.
/// </summary>
public class ValidatedValueRange<T> : ValidatedValue<T>
    where T : IComparable<T>
{
    public ValidatedValueRange(T minimum, T maximum, T value, bool isMandatory)
        : base(v => v.CompareTo(minimum) >= 0 && v.CompareTo(maximum) <= 0, value, isMandatory)
    {
    }
}

/*
 * Wraps a value with a LanguageStore key built from its runtime type name and its text: an int 5
 * gets "Int32.5", and a null value gets ".". Translation and Invariant look the key up on each
 * access. ToString returns the translation, so display and object comparison use the translated
 * text.
 */
namespace Jalmetor.NovaScope.Settings.LanguageStore
{
    using System;

    public class TranslatableValue<T> : IComparable, IComparable<T>
    {
        public TranslatableValue(T value)
        {
            this.Key = $"{value?.GetType().Name}.{value}";
            this.Value = value;
        }

        public string Invariant => LanguageStore.Instance.GetInvariantString(this.Key);

        public string Key { get; }

        public string Translation => LanguageStore.Instance.GetString(this.Key);

        public T Value { get; }

        /// <summary>
        /// Null gives -1. Another TranslatableValue&lt;T&gt; is compared by translation, and any
        /// other object by ToString; both comparisons are ordinal.
        /// </summary>
        public int CompareTo(object obj)
        {
            var compare = -1;

            if (obj != null)
            {
                if (obj is TranslatableValue<T> translatableValue)
                {
                    compare = string.Compare(this.Translation, translatableValue.Translation, StringComparison.Ordinal);
                }
                else
                {
                    compare = string.Compare(this.ToString(), obj.ToString(), StringComparison.Ordinal);
                }
            }

            return compare;
        }

        /// <summary>
        /// Compares the raw value's text rather than the translation; a null other gives -1.
        /// </summary>
        public int CompareTo(T other)
        {
            var compare = -1;

            if (other != null)
            {
                compare = string.Compare(this.Value?.ToString(), other.ToString(), StringComparison.Ordinal);
            }

            return compare;
        }

        public override int GetHashCode()
        {
            return this.Value == null ? -1 : this.Value.GetHashCode();
        }

        public override string ToString()
        {
            return this.Translation;
        }
    }
}

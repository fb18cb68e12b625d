namespace Jalmetor.NovaScope.Settings.Properties
{
    #region Namespaces

    using System;
    using JetBrains.Annotations;

    #endregion Namespaces

    /// <summary>
    /// These attributes only mark code for external static analysis tools; nothing in this file
    /// reads them at run time.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Property
        | AttributeTargets.Field
        | AttributeTargets.Parameter,
        AllowMultiple = true)]
    public sealed class ValueProviderAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueProviderAttribute"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public ValueProviderAttribute([NotNull] string name)
        {
            // The name is stored as given, and NotNull only documents the expectation for analysis
            // tools.
            Name = name;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [NotNull] public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvokerParameterNameAttribute"/> class.
        /// </summary>
        public InvokerParameterNameAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizationRequiredAttribute"/> class.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizationRequiredAttribute"/> class.
        /// </summary>
        /// <param name="required">if set to <c>true</c> [required].</param>
        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="LocalizationRequiredAttribute"/> is required.
        /// </summary>
        /// <value>
        ///   <c>true</c> if required; otherwise, <c>false</c>.
        /// </value>
        public bool Required { get; private set; }
    }

    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CannotApplyEqualityOperatorAttribute"/> class.
        /// </summary>
        public CannotApplyEqualityOperatorAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    [BaseTypeRequired(typeof (Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTypeRequiredAttribute"/> class.
        /// </summary>
        /// <param name="baseType">Type of the base.</param>
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            BaseType = baseType;
        }

        /// <summary>
        /// Gets the type of the base.
        /// </summary>
        /// <value>
        /// The type of the base.
        /// </value>
        [NotNull] public Type BaseType { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InstantHandleAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstantHandleAttribute"/> class.
        /// </summary>
        public InstantHandleAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PureAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PureAttribute"/> class.
        /// </summary>
        public PureAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SourceTemplateAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SourceTemplateAttribute"/> class.
        /// </summary>
        public SourceTemplateAttribute()
        {
        }
    }

    // ASP.NET MVC attributes

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AspMvcAreaMasterLocationFormatAttribute"/> class.
        /// </summary>
        /// <param name="format">The format.</param>
        public AspMvcAreaMasterLocationFormatAttribute([NotNull] string format)
        {
            Format = format;
        }

        /// <summary>
        /// Gets the format.
        /// </summary>
        /// <value>
        /// The format.
        /// </value>
        [NotNull] public string Format { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AspMvcAreaPartialViewLocationFormatAttribute"/> class.
        /// </summary>
        /// <param name="format">The format.</param>
        public AspMvcAreaPartialViewLocationFormatAttribute([NotNull] string format)
        {
            Format = format;
        }

        /// <summary>
        /// Gets the format.
        /// </summary>
        /// <value>
        /// The format.
        /// </value>
        [NotNull] public string Format { get; private set; }
    }
}

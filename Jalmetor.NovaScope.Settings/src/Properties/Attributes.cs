namespace Jalmetor.NovaScope.Settings.Properties
{
    using System;
    using System.Diagnostics.CodeAnalysis;


    /// <summary>
    /// Holds one location format string. AllowMultiple is set, so an assembly, property or field
    /// can declare several formats, each as its own attribute instance.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute {
        /// <summary>
        /// [NotNull] is a hint for code analysis only. The constructor does no check, so a null
        /// argument is stored as it is.
        /// </summary>
        public AspMvcAreaViewLocationFormatAttribute([NotNull] string format)
        {
            Format = format;
        }
        /// <summary>
        /// Set only by the constructor, so it always equals the argument given there.
        /// </summary>
        [NotNull]
        public string Format { get; }
    }


    /// <summary>
    ///     ASP.NET MVC attribute. Indicates the format string used to locate a Master Page on Controller property.
    ///     Use <see cref="StringFormatMethodAttribute" /> to specify members that are formatted as this format string.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class AspMvcMasterLocationFormatAttribute : Attribute {
        /// <summary>
        /// Works like the other location format attributes. The argument is stored unchecked, so a
        /// null passed here ends up in Format despite the annotation.
        /// </summary>
        public AspMvcMasterLocationFormatAttribute([NotNull] string format)
        {
            Format = format;
        }
        [NotNull]
        public string Format { get; }
    }


    /// <summary>
    ///     ASP.NET MVC attribute. Indicates the format string used to locate a Partial View on ASP.NET MVC <c>Controller</c>
    ///     or <c>HtmlHelper</c> property.
    ///     Use <see cref="StringFormatMethodAttribute" /> to specify members that are formatted as this format string.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class AspMvcPartialViewLocationFormatAttribute : Attribute {
        /// <summary>
        /// This constructor does no check either. [NotNull] does not stop a null from being stored.
        /// </summary>
        public AspMvcPartialViewLocationFormatAttribute([NotNull] string format)
        {
            Format = format;
        }
        [NotNull]
        public string Format { get; }
    }


    /// <summary>
    ///     ASP.NET MVC attribute. Indicates the format string used to locate a View on Controller property.
    ///     Use the <see cref="StringFormatMethodAttribute" /> to specify methods that are formatted as this format string.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class AspMvcViewLocationFormatAttribute : Attribute {
        /// <summary>
        /// Format is taken from here unchanged, with no validation of its placeholders.
        /// </summary>
        public AspMvcViewLocationFormatAttribute([NotNull] string format)
        {
            Format = format;
        }
        [NotNull]
        public string Format { get; }
    }

    /// <summary>
    /// A marker with no state. It is allowed on properties, fields and parameters, and only once
    /// per target because AllowMultiple is not set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class AspMvcMasterAttribute : Attribute {}

    /// <summary>
    /// Parameters only, with no data. Putting it on a method or property is a compile error.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcModelTypeAttribute : Attribute {}

    /// <summary>
    ///     <para>
    ///         ASP.NET MVC attribute. Allows disabling inspections for MVC views within a class or a method.
    ///     </para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class AspMvcSuppressViewErrorAttribute : Attribute {}

    /// <summary>
    ///     ASP.NET MVC attribute. Indicates that a parameter is an MVC display template.
    ///     Use the <see cref="AspMvcTemplateAttribute" /> to specify that the method is an MVC template.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class AspMvcDisplayTemplateAttribute : Attribute {}

    /// <summary>
    ///     ASP.NET MVC attribute. Indicates that a parameter is an MVC editor template.
    ///     Use the <see cref="AspMvcTemplateAttribute" /> to specify that the method is an MVC template.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class AspMvcEditorTemplateAttribute : Attribute {}

    /// <summary>
    ///     ASP.NET MVC attribute. Indicates that a parameter is an MVC template.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class AspMvcTemplateAttribute : Attribute {}

    /// <summary>
    ///     ASP.NET MVC attribute. Indicates that a parameter is an MVC view component.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class AspMvcViewComponentAttribute : Attribute {}

    /// <summary>
    ///     ASP.NET MVC attribute. When applied to a parameter of an attribute,
    ///     indicates that this parameter is an MVC action name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class AspMvcActionSelectorAttribute : Attribute {}

    /// <summary>
    /// Holds one name. It can appear only once per property, field or parameter because
    /// AllowMultiple stays false.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class HtmlAttributeValueAttribute : Attribute {
        /// <summary>
        /// The name is stored unchecked. [NotNull] only guides code analysis.
        /// </summary>
        public HtmlAttributeValueAttribute([NotNull] string name)
        {
            Name = name;
        }
        [NotNull]
        public string Name { get; }
    }

    /// <summary>
    ///     Razor attribute. Indicates that a parameter or a method is a Razor section.
    ///     Use this attribute for custom wrappers similar to
    ///     <c>System.Web.WebPages.WebPageBase.RenderSection(String)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class RazorSectionAttribute : Attribute {}

    /// <summary>
    ///     Indicates how method, constructor invocation, or property access
    ///     over collection type affects the contents of the collection.
    ///     Use <see cref="CollectionAccessType" /> to specify the access type.
    /// </summary>
    /// <remarks>
    ///     Using this attribute only makes sense if all collection methods are marked with this attribute.
    /// </remarks>
    /// <example><para>Example of the expected ReSharper warnings:</para>
    ///     <code>
    /// [CollectionAccess(CollectionAccessType.Read)]
    /// void ProcessCollection&lt;T&gt;(IEnumerable&lt;T&gt; collection) 
    /// {
    ///   if (collection.Contains(null)) // ReSharper warning: Expression is always 'false'.
    ///     Console.WriteLine(collection.Count); // OK
    ///   collection.Add(null); // ReSharper warning: Argument 'null' can not be put into 'collection'.
    /// }
    /// </code>
    /// </example>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class CollectionAccessAttribute : Attribute {
        /// <summary>
        /// The enum value is stored unchecked. A value cast from an integer outside the defined
        /// CollectionAccessType members is kept as given.
        /// </summary>
        public CollectionAccessAttribute(CollectionAccessType collectionAccessType)
        {
            CollectionAccessType = collectionAccessType;
        }
        public CollectionAccessType CollectionAccessType { get; }
    }

    /// <summary>
    /// A marker with no state. It is allowed only on methods and once per method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class AssertionMethodAttribute : Attribute {}

    /// <summary>
    ///     Indicates the condition parameter of the assertion method.
    ///     The method itself should be marked by <see cref="AssertionMethodAttribute" /> attribute.
    ///     The mandatory argument of the attribute is the assertion type.
    /// </summary>
    /// <example>
    ///     Using this attribute on boolean method parameters makes it possible to:
    ///     <list type="bullet">
    ///         <item>
    ///             infer nullity of some variables;
    ///         </item>
    ///         <item>
    ///             explicitly assert a desired state in several common scenarios.
    ///         </item>
    ///     </list>
    /// </example>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AssertionConditionAttribute : Attribute {
        /// <summary>
        /// As with CollectionAccess, any AssertionConditionType value is kept unchecked, including
        /// undefined ones cast from integers.
        /// </summary>
        public AssertionConditionAttribute(AssertionConditionType conditionType)
        {
            ConditionType = conditionType;
        }

        public AssertionConditionType ConditionType { get; }
    }

    /// <summary>
    ///     Indicates that the marked method unconditionally terminates control flow execution.
    /// </summary>
    [Obsolete("Use [ContractAnnotation('=> halt')] instead")]
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TerminatesProgramAttribute : Attribute {}

    /// <summary>
    /// Methods only, with no state. It marks the method as a whole, not its parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class LinqTunnelAttribute : Attribute {}

    /// <summary>
    ///     Indicates that IEnumerable passed as a parameter is not enumerated
    ///     and thus its items try not be accounted by code analysis.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class NoEnumerationAttribute : Attribute {
    }

    /// <summary>
    ///     Indicates that the marked parameter or field is used in a <a href="https://wikipedia.org/wiki/Regular_expression">regular expression</a>.
    ///     Use this annotation to enable the RegEx widget in JetBrains Rider or ReSharper.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class RegexPatternAttribute : Attribute {
    }
    /// <summary>
    ///     XAML attribute. Indicates the custom type that has ItemsSource property and should be treated
    ///     the same as <c>ItemsControl</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class XamlItemsControlAttribute : Attribute {}

    /// <summary>
    ///     XAML attribute. Indicates the property of some <c>BindingBase</c>-derived type, that
    ///     is used to bind some item of <c>ItemsControl</c>-derived type.
    ///     This annotation will enable the DataContext completion inside the corresponding
    ///     <c>BindingBase</c>-derived type markup extension.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class XamlItemBindingOfItemsControlAttribute : Attribute {}

    /// <summary>
    ///     XAML attribute. Indicates the property of some <c>Style</c>-derived type, that
    ///     is used to style items of <c>ItemsControl</c>-derived type. This annotation
    ///     will enable the DataContext and the Container completion inside the corresponding
    ///     <c>Style</c>-derived type markup extension.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class XamlItemStyleOfItemsControlAttribute : Attribute {}

    /// <summary>
    /// AllowMultiple lets one class declare several tag-to-type pairs, one attribute instance per
    /// child tag.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class AspChildControlTypeAttribute : Attribute {
        /// <summary>
        /// Both arguments are stored unchecked. Nothing here requires controlType to derive from
        /// any particular base type.
        /// </summary>
        public AspChildControlTypeAttribute([NotNull] string tagName, [NotNull] Type controlType)
        {
            TagName = tagName;
            ControlType = controlType;
        }

        /// <summary>
        /// Read-only after construction, like ControlType below.
        /// </summary>
        [NotNull]
        public string TagName { get; }
        [NotNull]
        public Type ControlType { get; }
    }

    /// <summary>
    ///     ASP.NET attribute. Indicates that ASP component data field
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class AspDataFieldAttribute : Attribute {}

    /// <summary>
    ///     ASP.NET attribute. Indicates that ASP DataSource property
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class AspDataFieldsAttribute : Attribute {}

    /// <summary>
    ///     ASP.NET attribute. Indicates that ASP component property name
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AspMethodPropertyAttribute : Attribute {}

    /// <summary>
    /// One class can list several required attributes, each as its own instance.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class AspRequiredAttributeAttribute : Attribute {
        /// <summary>
        /// The attribute name is stored exactly as passed, without trimming or case change.
        /// </summary>
        public AspRequiredAttributeAttribute([NotNull] string attribute)
        {
            Attribute = attribute;
        }

        [NotNull]
        public string Attribute { get; }
    }

    /// <summary>
    /// Allowed once per property. Its only data is the flag below.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AspTypePropertyAttribute : Attribute {
        /// <summary>
        /// There is no parameterless constructor, so every use must pass true or false explicitly.
        /// </summary>
        public AspTypePropertyAttribute(bool createConstructorReferences)
        {
            CreateConstructorReferences = createConstructorReferences;
        }

        public bool CreateConstructorReferences { get; }
    }

    /// <summary>
    /// Allowed only at assembly level and repeatable, so each imported namespace is its own
    /// attribute instance.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class RazorImportNamespaceAttribute : Attribute {
        public RazorImportNamespaceAttribute([NotNull] string name)
        {
            Name = name;
        }

        [NotNull]
        public string Name { get; }
    }

    /// <summary>
    ///     Razor attribute. Indicates a member is a Razor directive.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class RazorDirectiveAttribute : Attribute {
        /// <summary>
        /// The directive string is stored unchecked, like the other string-carrying attributes in
        /// this file.
        /// </summary>
        public RazorDirectiveAttribute([NotNull] string directive)
        {
            Directive = directive;
        }

        [NotNull]
        public string Directive { get; }
    }

    /// <summary>
    /// Methods only, with no state.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RazorHelperCommonAttribute : Attribute {}

    /// <summary>
    ///     Razor attribute. Indicates how to find a layout file for the marked page.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RazorLayoutAttribute : Attribute {}

    /// <summary>
    ///     Razor attribute. Indicates how to write an attribute value for the marked method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RazorWriteLiteralMethodAttribute : Attribute {}

    /// <summary>
    ///     Razor attribute. Indicates how to write a value for the marked method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RazorWriteMethodAttribute : Attribute {}

    /// <summary>
    ///     Razor attribute. Indicates that the marked parameter is a Razor write method,
    ///     so passed string should be checked for correct markup.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class RazorWriteMethodParameterAttribute : Attribute {}
}

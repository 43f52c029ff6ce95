using JetBrains.Annotations;

namespace FileDirect.Properties {
    internal sealed partial class Settings : System.Configuration.ApplicationSettingsBase {
        private static Settings defaultInstance = (Settings) Synchronized(new Settings());

        public static Settings Default {
            get { return defaultInstance; }
        }

        [System.Configuration.ApplicationScopedSetting]
        [System.Configuration.DefaultSettingValue("FileDirect")]
        public string DataFolderName {
            get { return (string) this["DataFolderName"]; }
        }

        /// <summary>
        /// Where the update check reads the newest version; empty turns the check off.
        /// </summary>
        [System.Configuration.ApplicationScopedSetting]
        [System.Configuration.DefaultSettingValue("")]
        public string UpdateUrl {
            get { return (string) this["UpdateUrl"]; }
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Parameter)]
    public sealed class AspMvcControllerAttribute : System.Attribute {
        public AspMvcControllerAttribute() {
        }

        public AspMvcControllerAttribute(string anonymousProperty) {
            AnonymousProperty = anonymousProperty;
        }

        public string AnonymousProperty { get; private set; }
    }

    [System.AttributeUsage(System.AttributeTargets.Parameter)]
    public sealed class AspMvcMasterAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.Parameter)]
    public sealed class AspMvcModelTypeAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Parameter)]
    public sealed class AspMvcPartialViewAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method)]
    public sealed class AspMvcSuppressViewErrorAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.Parameter)]
    public sealed class AspMvcDisplayTemplateAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.Parameter)]
    public sealed class AspMvcEditorTemplateAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.Parameter)]
    public sealed class AspMvcTemplateAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Parameter)]
    public sealed class AspMvcViewAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.Parameter)]
    public sealed class AspMvcViewComponentAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Parameter)]
    public sealed class AspMvcViewComponentViewAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.Property | System.AttributeTargets.Parameter)]
    public sealed class AspMvcActionSelectorAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Parameter)]
    public sealed class RazorSectionAttribute : System.Attribute {
    }

    /// <summary>
    ///     Indicates how method, constructor invocation, or property access
    ///     over collection type affects the contents of the collection.
    /// </summary>
    /// Use <see cref="CollectionAccessType" /> to specify the access type.
    [System.AttributeUsage(System.AttributeTargets.Constructor | System.AttributeTargets.Method | System.AttributeTargets.Property)]
    public sealed class CollectionAccessAttribute : System.Attribute {
        public CollectionAccessAttribute(CollectionAccessType collectionAccessType) {
            CollectionAccessType = collectionAccessType;
        }

        public CollectionAccessType CollectionAccessType { get; private set; }
    }

    [System.AttributeUsage(System.AttributeTargets.Method)]
    public sealed class AssertionMethodAttribute : System.Attribute {
    }

    /// <summary>Indicates that the marked parameter should be evaluated to true.</summary>
    [System.AttributeUsage(System.AttributeTargets.Parameter)]
    public sealed class AssertionConditionAttribute : System.Attribute {
        public AssertionConditionAttribute(AssertionConditionType conditionType) {
            ConditionType = conditionType;
        }

        public AssertionConditionType ConditionType { get; private set; }
    }

    [System.AttributeUsage(System.AttributeTargets.Method)]
    [System.Obsolete("Use [ContractAnnotation('=> halt')] instead")]
    public sealed class TerminatesProgramAttribute : System.Attribute {
    }

    /// <summary>
    ///     Indicates that method is pure LINQ method, with postponed enumeration (like Enumerable.Select, .Where).
    ///     This annotation allows to enable additional analysis of expression's contents, which could be missing otherwise.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public sealed class LinqTunnelAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.Parameter)]
    public sealed class NoEnumerationAttribute : System.Attribute {
    }

    /// <summary>
    ///     Indicates that parameter is regular expression pattern.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Parameter)]
    public sealed class RegexPatternAttribute : System.Attribute {
    }

    /// <summary>
    ///     Indicates that marked class should be treated as a XAML's ItemsControl - as if it has been registered
    ///     as an ItemsControl via
    ///     <code>ItemsControl.ItemsSourceProperty.OverrideMetadata(typeof(WPFItemsControl), ...);  </code>
    ///     or via dependency property DependencyProperty.OverrideMetadata(typeof(WPFItemsControl), new (IsItemsHost = true...)
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public sealed class XamlItemsControlAttribute : System.Attribute {
    }

    /// <summary>
    ///     Indicates that marked property is an item binding of some ancestor items control - as if it has been
    ///     registered via
    ///     <code>ItemsControl.ItemTemplateProperty.OverrideMetadata(typeof(WPFItemsControl), ...);</code>
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public sealed class XamlItemBindingOfItemsControlAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
    public sealed class AspChildControlTypeAttribute : System.Attribute {
        public AspChildControlTypeAttribute(string tagName, System.Type controlType) {
            TagName = tagName;
            ControlType = controlType;
        }

        public string TagName { get; private set; }

        public System.Type ControlType { get; private set; }
    }

    [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Property)]
    public sealed class AspDataFieldAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Property)]
    public sealed class AspDataFieldsAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.Property)]
    public sealed class AspMethodPropertyAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
    public sealed class AspRequiredAttributeAttribute : System.Attribute {
        public AspRequiredAttributeAttribute([NotNull] string attribute) {
            Attribute = attribute;
        }

        public string Attribute { get; private set; }
    }

    [System.AttributeUsage(System.AttributeTargets.Property)]
    public sealed class AspTypePropertyAttribute : System.Attribute {
        public bool CreateConstructorReferences { get; private set; }

        public AspTypePropertyAttribute(bool createConstructorReferences) {
            CreateConstructorReferences = createConstructorReferences;
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class RazorInjectionAttribute : System.Attribute {
        public RazorInjectionAttribute(string type, string fieldName) {
            Type = type;
            FieldName = fieldName;
        }

        public string Type { get; private set; }

        public string FieldName { get; private set; }
    }

    [System.AttributeUsage(System.AttributeTargets.Method)]
    public sealed class RazorHelperCommonAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.Property)]
    public sealed class RazorLayoutAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.Method)]
    public sealed class RazorWriteLiteralMethodAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.Method)]
    public sealed class RazorWriteMethodAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.Parameter)]
    public sealed class RazorWriteMethodParameterAttribute : System.Attribute {
    }

    [System.AttributeUsage(System.AttributeTargets.All)]
    public sealed class NoReorder : System.Attribute {
    }
}

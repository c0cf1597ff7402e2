using System;

namespace WindowsFirewallControl.Annotations {
    /// <summary>
    /// Indicates whether the marked element should be localized.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class LocalizationRequiredAttribute : Attribute {
        /// <summary>
        /// A bare [LocalizationRequired] means localization is required.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true) {
        }

        public LocalizationRequiredAttribute(bool required) {
            Required = required;
        }

        /// <summary>
        /// Read only through reflection, so it is marked as used to keep analysis from reporting
        /// it.
        /// </summary>
        [UsedImplicitly]
        public bool Required { get; private set; }

        /// <summary>
        /// Two instances are equal when their Required values match. Any other type, or null, is
        /// unequal.
        /// </summary>
        public override bool Equals(object obj) {
            var attribute = obj as LocalizationRequiredAttribute;
            return attribute != null && attribute.Required == Required;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Indicates that the marked method builds string by a format pattern and (optional) arguments.
    /// The parameter, which contains the format string, should be annotated with <see cref="StringFormatMethodAttribute"/>.
    /// </summary>
    /// <example><code>
    /// [NotNull, StringFormatMethod("pattern")]
    /// public string ComposeString(string pattern, params object[] args) {
    ///   return string.Format(pattern, args); // No warnings.
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class StringFormatMethodAttribute : Attribute {
        /// <summary>
        /// Specifies which parameter of an annotated method should be treated as format-string.
        /// </summary>
        public StringFormatMethodAttribute(string formatParameterName) {
            // Holds the parameter name as given. It is not checked against the method's
            // parameters.
            FormatParameterName = formatParameterName;
        }

        /// <summary>
        /// Gets the format parameter name.
        /// </summary>
        [UsedImplicitly]
        public string FormatParameterName { get; private set; }
    }

    /// <summary>
    /// Indicates that the parameter receives a method name in the Invoker class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute { }

    /// <summary>
    /// When applied to a target attribute, specifies a requirement for any type marked
    /// with the target attribute to implement or inherit specific type or types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute {
        /// <summary>
        /// Defines a list of base types required for types to which specified attribute is applied.
        /// </summary>
        public BaseTypeRequiredAttribute(Type baseType) {
            // The single type is wrapped in an array. Apply the attribute again to require more
            // base types, since AllowMultiple is true.
            BaseTypes = new[] { baseType };
        }

        /// <summary>
        /// Gets a list of base types required for types to which this attribute is applied.
        /// </summary>
        public Type[] BaseTypes { get; private set; }
    }

    /// <summary>
    /// Marks a publicly available API that should not be reported as unused.
    /// </summary>
    [MeansImplicitUse]
    public sealed class PublicAPIAttribute : Attribute {
        /// <summary>
        /// Marker only, with no state.
        /// </summary>
        public PublicAPIAttribute() {
        }

        /// <summary>
        /// The comment text is accepted but not stored.
        /// </summary>
        public PublicAPIAttribute(string comment) {
        }
    }

    /// <summary>
    /// Indicates that the delegate or enumerable passed as parameter is handled
    /// while the method is executing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
    public sealed class InstantHandleAttribute : Attribute {
    }

    /// <summary>
    /// Indicates that the method does not make any observable state changes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class PureAttribute : Attribute {
    }

    /// <summary>
    /// Specify the details of implicitly used symbol when it is marked 
    /// with <see cref="MeansImplicitUseAttribute"/> or <see cref="UsedImplicitlyAttribute"/>
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags {
        /// <summary>
        /// Access 1 | Assign 2 | InstantiatedWithFixedConstructorSignature 4 gives 7. Defined
        /// before its parts, which is legal for enum constants.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>Only entity marked with attribute considered used</summary>
        Access = 1,
        /// <summary>Indicates implicit assignment to a member</summary>
        Assign = 2,
        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature.
        /// That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>Indicates implicit instantiation of a type</summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }

    /// <summary>
    /// Specify what is considered to be used implicitly 
    /// when marked with <see cref="MeansImplicitUseAttribute"/> 
    /// or <see cref="UsedImplicitlyAttribute"/>
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags {
        /// <summary>
        /// Default is Itself, value 1. WithMembers is Itself 1 | Members 2, which gives 3.
        /// </summary>
        Default = Itself,
        Itself = 1,
        /// <summary>Members of entity marked with attribute are considered used</summary>
        Members = 2,
        /// <summary>Entity marked with attribute and all its members considered used</summary>
        WithMembers = Itself | Members
    }

    /// <summary>
    /// Marks a symbol that is used implicitly (by reflection or binding), so it is not reported
    /// as unused.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class UsedImplicitlyAttribute : Attribute {
    }

    /// <summary>
    /// Marks an attribute whose targets count as used implicitly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = true)]
    public sealed class MeansImplicitUseAttribute : Attribute {
    }

    /// <summary>
    /// Marks a parameter or member that holds a path to a file or folder.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class PathReferenceAttribute : Attribute {
    }

    #region ASP.NET MVC attributes

    /// <summary>
    /// ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter
    /// is an MVC master. Use this attribute for custom wrappers similar to
    /// <c>System.Web.Mvc.Controller.View(String, String)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcMasterAttribute : Attribute {
    } 
    /// <summary>
    /// ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter
    /// is an MVC model type. Use this attribute for custom wrappers similar to
    /// <c>System.Web.Mvc.Controller.View(String, Object)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcModelTypeAttribute : Attribute {
    } 
    /// <summary>
    /// ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter
    /// is an MVC partial view. If applied to a method, the MVC partial view name is calculated implicitly
    /// from the context. Use this attribute for custom wrappers similar to
    /// <c>System.Web.Mvc.Html.RenderPartialExtensions.RenderPartial(HtmlHelper, String)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method)]
    public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute {
    }

    /// <summary>
    /// Marker attribute with no members. It applies to methods and classes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public sealed class AspMvcSupressViewErrorAttribute : Attribute {
    }

    /// <summary>
    /// Marker attribute with no members. It applies to parameters only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcDisplayTemplateAttribute : Attribute {
    }

    /// <summary>
    /// Marker attribute with no members. It applies to parameters only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcEditorTemplateAttribute : Attribute {
    }
 
    /// <summary>
    /// ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter
    /// is an MVC view. If applied to a method, the MVC view name is calculated implicitly
    /// from the context. Use this attribute for custom wrappers similar to
    /// <c>System.Web.Mvc.Controller.View(Object)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method)]
    public sealed class AspMvcViewAttribute : PathReferenceAttribute {
    }

    /// <summary>
    /// ASP.NET MVC attribute. When applied to a parameter of an attribute,
    /// indicates that this parameter is an MVC action name.
    /// </summary>
    /// <example><code>
    /// [ActionName("Foo")]
    /// public ActionResult Login(string returnUrl) {
    ///   ViewBag.ReturnUrl = Url.Action("Foo"); // OK
    ///   return RedirectToAction("Bar"); // Error: Cannot resolve action
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class AspMvcActionSelectorAttribute : Attribute {
    }

    /// <summary>
    /// Marker attribute with no members. It applies to parameters and methods and is inherited by
    /// overrides.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method, Inherited = true)]
    public sealed class RazorSectionAttribute : Attribute {
    }

    #endregion
}

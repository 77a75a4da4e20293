using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;

namespace CompiledAvaloniaXaml;

/// <summary>
/// The context that views built by hand in the compiled-XAML form (SendView) create: it hands the root
/// object, the name scope, the parents stack and the shared services to the deferred templates.
/// </summary>
public static class XamlIlContext
{
    public class Context<TTarget> : IServiceProvider, IAvaloniaXamlIlEagerParentStackProvider, IRootObjectProvider, IUriContext, IProvideValueTarget
    {
        private readonly IServiceProvider? parentServices;
        private readonly object[] staticProviders;
        private readonly List<object> parents = new();

        public Context(IServiceProvider? parentServices, object[] staticProviders, string baseUri)
        {
            this.parentServices = parentServices;
            this.staticProviders = staticProviders;
            BaseUri = new Uri(baseUri, UriKind.RelativeOrAbsolute);
        }

        public TTarget RootObject { get; set; }
        public object IntermediateRoot { get; set; }
        public INameScope AvaloniaNameScope { get; } = new NameScope();
        public Uri BaseUri { get; set; }

        object IRootObjectProvider.RootObject => RootObject!;
        object IRootObjectProvider.IntermediateRootObject => IntermediateRoot;
        public IEnumerable<object> Parents => Enumerable.Reverse(parents);
        public IReadOnlyList<object> DirectParentsStack => parents;
        public IAvaloniaXamlIlEagerParentStackProvider? ParentProvider => parentServices?.GetService(typeof(IAvaloniaXamlIlParentStackProvider)) as IAvaloniaXamlIlEagerParentStackProvider;

        /// <summary>The property a markup extension provides a value for (a setter's value).</summary>
        public object? ProvideTargetProperty { get; set; }

        object IProvideValueTarget.TargetObject => parents.LastOrDefault()!;
        object IProvideValueTarget.TargetProperty => ProvideTargetProperty!;

        public void PushParent(object parent) => parents.Add(parent);

        public void PopParent() => parents.RemoveAt(parents.Count - 1);

        public object? GetService(Type serviceType)
        {
            if (serviceType == typeof(INameScope))
                return AvaloniaNameScope;
            if (serviceType.IsInstanceOfType(this))
                return this;
            return staticProviders.FirstOrDefault(serviceType.IsInstanceOfType) ?? parentServices?.GetService(serviceType);
        }
    }
}

/// <summary>The services shared by the compiled styles (vp.xf).</summary>
public static class SharedServices
{
    public static readonly CompiledStyles.NamespaceInfoProvider Singleton = CompiledStyles.NamespaceInfoProvider.Singleton;
}

/// <summary>The properties the compiled styles set through markup extensions.</summary>
public static class XamlIlHelpers
{
    /// <summary>A setter's value.</summary>
    public static object SetterValueProperty() => typeof(Avalonia.Styling.Setter).GetProperty(nameof(Avalonia.Styling.Setter.Value))!;
}

public partial class DataGridStyles
{
    /// <summary>The template of a cell still loading: a turning ring.</summary>
    private static class XamlClosure_4
    {
        public static object Build_1(IServiceProvider services) => new AvaloniaProgressRing.ProgressRing
        {
            IsActive = true, Width = 20, Height = 20,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
        };
    }
}

public partial class CompiledStyles
{
    /// <summary>The services shared by the hand-built views: no XML namespaces of their own.</summary>
    public class NamespaceInfoProvider : IAvaloniaXamlIlXmlNamespaceInfoProvider
    {
        public static readonly NamespaceInfoProvider Singleton = new();

        public IReadOnlyDictionary<string, IReadOnlyList<AvaloniaXamlIlXmlNamespaceInfo>> XmlNamespaces { get; } = new Dictionary<string, IReadOnlyList<AvaloniaXamlIlXmlNamespaceInfo>>();
    }
}

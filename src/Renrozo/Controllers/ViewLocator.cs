/*
 * Resolves ReactiveUI views by asking Splat's Locator for the IViewFor<> registered for a view
 * model's type, optionally narrowed by a contract string.
 */
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Svg.Skia;
using ReactiveUI;
using Splat;

namespace Renrozo.Controllers
{
    public class ViewLocator : IViewLocator, Splat.IEnableLogger
    {
        public IViewFor? ResolveView<T>(T viewModel, string? pretty = null)
            where T : class
        {
            // Only the static type T selects the service; the viewModel instance itself is not
            // consulted.
            return Locator.Current.GetService(typeof(IViewFor<T>), pretty) as IViewFor<T>;
        }

        public IViewFor? ResolveViewUnsafe(object? viewModel, string? pretty = null) => ResolveView(viewModel, pretty);

        public IViewFor? ResolveView(object? viewModel, string? pretty = null)
        {
            // Built from the runtime type, so a view model held as object still finds the view
            // registered for its concrete type.
            Type type = typeof(IViewFor<>).MakeGenericType(new Type[] { viewModel.GetType() });
            return Locator.Current.GetService(type, pretty) as IViewFor;
        }
    }
}

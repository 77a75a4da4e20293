using Avalonia.Controls;

namespace Renrozo.User_Controls
{
    /// <summary>The big round button: its content (rings and icons by enabled state) built by its template.</summary>
    public partial class PlayButton
    {
        protected override void OnInitialized()
        {
            base.OnInitialized();
            RoundButton.Content = PlayIconTemplate.Build(new CompiledAvaloniaXaml.XamlIlContext.Context<PlayButton>(null, [], "avares://Renrozo/Renrozo/User_Controls/PlayButton.axaml") { RootObject = this });
        }
    }

    /// <summary>The user whose button it is.</summary>
    public class UserVM : ReactiveUI.ReactiveObject
    {
    }
}

namespace Renrozo.Views
{
    /// <summary>A small round button: its content built in code.</summary>
    public partial class RoundButtonView : UserControl
    {
        public RoundButtonView()
        {
            InitializeComponent();
            RoundButton.Content = RoundButtonContent.Build(new NameScope());
        }
    }
}

namespace App.Views
{
    /// <summary>A player's round play button: its content built by its template.</summary>
    public partial class PlayerView
    {
        protected override void OnInitialized()
        {
            base.OnInitialized();
            RoundButton.Content = Templates.BuildPlayButtonContent(new CompiledAvaloniaXaml.XamlIlContext.Context<PlayerView>(null, [], "avares://Renrozo/App/Views/MainWindow.axaml") { RootObject = this });
        }
    }
}

namespace App.ViewModels
{
    /// <summary>The player the view shows.</summary>
    public class PlayerViewModel : ReactiveUI.ReactiveObject
    {
    }
}

namespace Renrozo.Features.Catalog
{
    /// <summary>An asset's state indicator on its round button.</summary>
    public partial class AssetDetailsView
    {
        public AssetDetailsView()
        {
            InitializeComponent();
            RoundButton.Content = Templates.BuildStateIndicator(new CompiledAvaloniaXaml.XamlIlContext.Context<AssetDetailsView>(null, [], "avares://Renrozo/Renrozo/Features/Catalog/AssetDetailsView.axaml") { RootObject = this });
        }
    }
}

namespace Renrozo.ViewModels
{
    /// <summary>The asset the details view shows.</summary>
    public class AssetDetailsViewModel : ReactiveUI.ReactiveObject
    {
    }
}

namespace Renrozo.Classes { }
namespace Renrozo.Features.Editor { }

/*
 * Exposes one shared AppConnector through a static, settable, nullable property.
 */
using Renrozo.Api;

namespace Renrozo.UI.ViewModels;

public class MainWindowViewModel
{
    public static AppConnector? Soldaro { get; set; }
}

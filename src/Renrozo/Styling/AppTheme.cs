using System.Net.Http;
using System.Text.Json.Serialization;
using Avalonia.Styling;
using Refit;


namespace Renrozo.Styling;

public partial class AppTheme
{
}

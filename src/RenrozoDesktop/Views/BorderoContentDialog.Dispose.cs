namespace RenrozoDesktop.Views;

public partial class BorderoContentDialog : IDisposable
{
	/// <summary>
	/// Detaches the song list from the grid, so the closed dialog no longer draws the collection.
	/// </summary>
	public void Dispose() => ListaCanzoni.ItemsSource = null;
}

using System.Windows.Input;
using ReactiveUI;

namespace Renrozo.ViewModels;

/// <summary>
/// A navigation button of the main window: its label and the page it opens.
/// </summary>
public class NavButtonView : ReactiveObject
{
    public NavButtonView(string title, Func<Task> open)
    {
        Title = title;
        Command = ReactiveCommand.CreateFromTask(open);
    }

    public string Title { get; }

    public ICommand Command { get; }
}

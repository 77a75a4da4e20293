/*
 * A settable holder for one DualityViewModel, which is null until assigned.
 */
namespace Renrozo.Desktop
{
    public class ViewModelHolder
    {
        public DualityViewModel ViewModel { get; set; }
    }
}

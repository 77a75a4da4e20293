/*
 * A page controller that adds nothing beyond its base controller's construction.
 */
using a;
using Views;
using Models;
using Sessions;

namespace Pages
{
    public class FreeFix : Views.ControllerBase
    {
        public FreeFix() : base() { }
    }
}

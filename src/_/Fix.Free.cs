using a;
using 똜;
using 뙍;
using 뙭;

namespace 뙉
{
    /// <summary>
    /// Model with no behaviour beyond the base class.
    /// </summary>
    public class FreeFix : 똜.뙨
    {
        public FreeFix() : base() { }
    }
}

// Stand-in for blr.Unity, a part of the maker's GUI library (not rebuilt here): the screen-change
// callback, raised by the GUI camera stand-in a frame after the screen changed, and the alignment
// modes that GUI items align to.
using System;

namespace blr.Unity
{
    public static class blrSystem
    {
        public static Action onScreenChangedCallback;
    }

    public class blrAlignUtility
    {
        public enum EMode
        {
            Center
        }
    }
}

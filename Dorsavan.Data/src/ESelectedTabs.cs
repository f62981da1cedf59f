/*
 * Bit flags for which tabs are chosen; All equals 7.
 */
using System;

namespace Talderia.Dorsavan.Data
{
    [Flags]
    public enum ESelectedTabs
    {
        None = 0,
        Web = 1,
        App = 2,
        Pause = 4,
        All = Web | App | Pause
    }
}

using System.Runtime.InteropServices;

namespace DRALEDEX.imcontrol
{
    /// <summary>The TOKEN_PRIVILEGES of one privilege that AdjustTokenPrivileges takes.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TokPriv1Luid
    {
        public int Count;
        public long Luid;
        public int Attr;
    }
}

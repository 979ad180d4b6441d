using System;
using System.Linq;
using System.Reflection;

namespace EVADE
{
    [global::System.Serializable]
    public class FixedUri : Uri
    {
        public FixedUri(string uriString)
            : base(uriString)
        {
            ForceCanonicalPathAndQuery();
        }

        private void ForceCanonicalPathAndQuery()
        {
            // Reading PathAndQuery first makes Uri compute and store it before its flags are
            // changed below.
            string paq = PathAndQuery; // force from lazy init to simple field init

            // If this runtime's Uri has no private "_flags" field, GetField returns null and the
            // next line throws.
            FieldInfo flagsFieldInfo = typeof(Uri).GetField("_flags", BindingFlags.Instance | BindingFlags.NonPublic);

            ulong flags = (ulong)flagsFieldInfo.GetValue(this);

            // Remove the path and query not-canonical flags
            flags &= ~((ulong)0x30);

            // Remove the escaped path and query not-canonical flags as well
            flags &= ~((ulong)(0x400 | 0x800 | 0x10 | 0x20));

            // Save flags
            flagsFieldInfo.SetValue(this, flags);
        }
    }
}

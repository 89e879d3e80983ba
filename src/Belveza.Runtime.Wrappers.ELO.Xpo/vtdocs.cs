/*
 * Maps a vtdocs row as an XPO object keyed by the pair objid and objdoc, with a code and a retry
 * count. Callers set both key parts, since nothing generates them.
 */
using DevExpress.Xpo;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public class vtdocs(Session session) : XPLiteObject(session)
    {
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        private int fvtcode;
        public int vtcode
        {
            get { return fvtcode; }
            set { SetPropertyValue(nameof(vtcode), ref fvtcode, value); }
        }
        private int fretries;
        /// <summary>
        /// retries is a plain counter column. Any increment is left to callers, who must save for
        /// it to persist.
        /// </summary>
        public int retries
        {
            get { return fretries; }
            set { SetPropertyValue(nameof(retries), ref fretries, value); }
        }
        [Key, Persistent]
        public CompoundKey1Struct CompoundKey1;

        public struct CompoundKey1Struct
        {
            [Persistent("objid")] public int objid { get; set; }
            [Persistent("objdoc")] public int objdoc { get; set; }
        }
    }
}

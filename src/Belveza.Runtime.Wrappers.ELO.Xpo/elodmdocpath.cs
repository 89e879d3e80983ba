/*
 * Maps a row that assigns a path id to one document slot, identified by docid and pathindex.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public class elodmdocpath : XPLiteObject
    {
        int fpathid;
        public int pathid
        {
            get
            {
                return fpathid;
            }
            set
            {
                SetPropertyValue<int>(nameof(pathid), ref fpathid, value);
            }
        }
        /// <summary>
        /// Compound key that maps to the docid and pathindex columns. The caller must set both,
        /// since nothing here assigns them, and each pair may appear in only one row.
        /// </summary>
        [Key]
        [Persistent]
        public CompoundKey1Struct CompoundKey1;
        public elodmdocpath(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
        public struct CompoundKey1Struct
        {
            [Persistent("docid")]
            public int docid { get; set; }
            [Persistent("pathindex")]
            public int pathindex { get; set; }
        }
    }
} // namespace Belveza.Runtime.Wrappers.ELO.Xpo

/*
 * Maps an swl entry of up to 250 characters, keyed by its owning swlgrp together with a
 * 32-character orderid string. Through the shared association, each entry appears in that group's
 * keywords collection.
 */
using DevExpress.Xpo;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public class swl(Session session) : XPLiteObject(session)
    {
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        private string fentry;
        [Size(250)]
        public string entry
        {
            get { return fentry; }
            set { SetPropertyValue(nameof(entry), ref fentry, value); }
        }
        [Key, Persistent]
        public CompoundKey1Struct CompoundKey1;

        public struct CompoundKey1Struct
        {
            /// <summary>
            /// Size(40) matches the 40-character string key of swlgrp. NoForeignKey leaves the link
            /// unenforced in the database.
            /// </summary>
            [Persistent("groupid"), Association("swlReferencesswlgrp"), NoForeignKey, Size(40)] public swlgrp groupid { get; set; }
            [Persistent("orderid"), Size(32)] public string orderid { get; set; }
        }
    }
}

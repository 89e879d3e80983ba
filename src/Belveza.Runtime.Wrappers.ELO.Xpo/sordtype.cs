/*
 * Maps a sordtype row as an XPO object keyed by an int id. It carries name, extensions, package,
 * guid, type, translation key and display-name strings, plus two optional binary icons, each with
 * its own type string. The key is marked [Key] without auto-generation and no save hook assigns
 * it, so callers supply id. Most string columns are capped at 255 characters, guid at 40 and the
 * icon type strings at 100.
 */
using DevExpress.Xpo;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public class sordtype(Session session) : XPLiteObject(session)
    {
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        private int fid;
        /// <summary>
        /// id comes from the caller. Saving two new objects with the same id makes the second
        /// insert collide on the key.
        /// </summary>
        [Key]
        public int id
        {
            get { return fid; }
            set { SetPropertyValue(nameof(id), ref fid, value); }
        }
        private string fname;
        [Size(255)]
        public string name
        {
            get { return fname; }
            set { SetPropertyValue(nameof(name), ref fname, value); }
        }
        private string fextensions;
        [Size(255)]
        public string extensions
        {
            get { return fextensions; }
            set { SetPropertyValue(nameof(extensions), ref fextensions, value); }
        }
        private string fpackagename;
        [Size(255)]
        public string packagename
        {
            get { return fpackagename; }
            set { SetPropertyValue(nameof(packagename), ref fpackagename, value); }
        }
        private string fguid;
        /// <summary>
        /// guid has a length cap but no index here, so the database enforces no uniqueness for it.
        /// </summary>
        [Size(40)]
        public string guid
        {
            get { return fguid; }
            set { SetPropertyValue(nameof(guid), ref fguid, value); }
        }
        private int ftype;
        public int type
        {
            get { return ftype; }
            set { SetPropertyValue(nameof(type), ref ftype, value); }
        }
        private string fnametranslationkey;
        [Size(255)]
        public string nametranslationkey
        {
            get { return fnametranslationkey; }
            set { SetPropertyValue(nameof(nametranslationkey), ref fnametranslationkey, value); }
        }
        private string fdisplayname;
        [Size(255)]
        public string displayname
        {
            get { return fdisplayname; }
            set { SetPropertyValue(nameof(displayname), ref fdisplayname, value); }
        }
        private byte[]? ficon;
        /// <summary>
        /// icon is nullable and has no Size attribute, so XPO maps it to a binary column. Null
        /// means no icon is stored.
        /// </summary>
        public byte[]? icon
        {
            get { return ficon; }
            set { SetPropertyValue(nameof(icon), ref ficon, value); }
        }
        private string? ficontype;
        /// <summary>
        /// icontype is kept separately from the bytes in icon. The two are set independently, so
        /// nothing here keeps them in step.
        /// </summary>
        [Size(100)]
        public string? icontype
        {
            get { return ficontype; }
            set { SetPropertyValue(nameof(icontype), ref ficontype, value); }
        }
        private byte[]? fworkflowicon;
        /// <summary>
        /// workflowicon mirrors icon as a second optional image, with its own type in
        /// workflowicontype.
        /// </summary>
        public byte[]? workflowicon
        {
            get { return fworkflowicon; }
            set { SetPropertyValue(nameof(workflowicon), ref fworkflowicon, value); }
        }
        private string? fworkflowicontype;
        [Size(100)]
        public string? workflowicontype
        {
            get { return fworkflowicontype; }
            set { SetPropertyValue(nameof(workflowicontype), ref fworkflowicontype, value); }
        }
    }
}

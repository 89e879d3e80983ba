/*
 * Maps a translations row as an XPO object keyed by a 40-character guid string. It carries
 * timestamps, a status, exactly thirty text slots lang1 to lang30, a translation key, a package
 * name and a level. Each slot is an independent column of up to 2000 characters, and the class
 * never relates the slots to one another or to any language list. Nothing generates the key or
 * fills any slot, so callers must set guid and whichever slots they need before saving.
 */
using DevExpress.Xpo;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public class translations(Session session) : XPLiteObject(session)
    {
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        private string fguid;
        /// <summary>
        /// guid is both the key and the identity used to load a row, so changing it on a loaded
        /// object points the object at a different row.
        /// </summary>
        [Key, Size(40)]
        public string guid
        {
            get { return fguid; }
            set { SetPropertyValue(nameof(guid), ref fguid, value); }
        }
        private string ftstamp;
        /// <summary>
        /// These timestamps are capped at 40 characters, while the other tables' timestamp columns
        /// here allow 20.
        /// </summary>
        [Size(40)]
        public string tstamp
        {
            get { return ftstamp; }
            set { SetPropertyValue(nameof(tstamp), ref ftstamp, value); }
        }
        private string ftstampsync;
        /// <summary>
        /// tstampsync is a separate column from tstamp, and the class never copies one into the
        /// other.
        /// </summary>
        [Size(40)]
        public string tstampsync
        {
            get { return ftstampsync; }
            set { SetPropertyValue(nameof(tstampsync), ref ftstampsync, value); }
        }
        private int fstatus;
        /// <summary>
        /// status is a plain int with no database default and no checks, so any value is accepted.
        /// </summary>
        public int status
        {
            get { return fstatus; }
            set { SetPropertyValue(nameof(status), ref fstatus, value); }
        }
        private string flang1;
        /// <summary>
        /// lang1 through lang30 share one pattern: a nullable string field, a 2000-character cap
        /// and a SetPropertyValue setter. A new slot needs all three, plus the matching column in
        /// the database.
        /// </summary>
        [Size(2000)]
        public string lang1
        {
            get { return flang1; }
            set { SetPropertyValue(nameof(lang1), ref flang1, value); }
        }
        private string flang2;
        [Size(2000)]
        public string lang2
        {
            get { return flang2; }
            set { SetPropertyValue(nameof(lang2), ref flang2, value); }
        }
        private string flang3;
        [Size(2000)]
        public string lang3
        {
            get { return flang3; }
            set { SetPropertyValue(nameof(lang3), ref flang3, value); }
        }
        private string flang4;
        [Size(2000)]
        public string lang4
        {
            get { return flang4; }
            set { SetPropertyValue(nameof(lang4), ref flang4, value); }
        }
        private string flang5;
        [Size(2000)]
        public string lang5
        {
            get { return flang5; }
            set { SetPropertyValue(nameof(lang5), ref flang5, value); }
        }
        private string flang6;
        [Size(2000)]
        public string lang6
        {
            get { return flang6; }
            set { SetPropertyValue(nameof(lang6), ref flang6, value); }
        }
        private string flang7;
        [Size(2000)]
        public string lang7
        {
            get { return flang7; }
            set { SetPropertyValue(nameof(lang7), ref flang7, value); }
        }
        private string flang8;
        [Size(2000)]
        public string lang8
        {
            get { return flang8; }
            set { SetPropertyValue(nameof(lang8), ref flang8, value); }
        }
        private string flang9;
        [Size(2000)]
        public string lang9
        {
            get { return flang9; }
            set { SetPropertyValue(nameof(lang9), ref flang9, value); }
        }
        private string flang10;
        [Size(2000)]
        public string lang10
        {
            get { return flang10; }
            set { SetPropertyValue(nameof(lang10), ref flang10, value); }
        }
        private string flang11;
        [Size(2000)]
        public string lang11
        {
            get { return flang11; }
            set { SetPropertyValue(nameof(lang11), ref flang11, value); }
        }
        private string flang12;
        [Size(2000)]
        public string lang12
        {
            get { return flang12; }
            set { SetPropertyValue(nameof(lang12), ref flang12, value); }
        }
        private string flang13;
        [Size(2000)]
        public string lang13
        {
            get { return flang13; }
            set { SetPropertyValue(nameof(lang13), ref flang13, value); }
        }
        private string flang14;
        [Size(2000)]
        public string lang14
        {
            get { return flang14; }
            set { SetPropertyValue(nameof(lang14), ref flang14, value); }
        }
        private string flang15;
        [Size(2000)]
        public string lang15
        {
            get { return flang15; }
            set { SetPropertyValue(nameof(lang15), ref flang15, value); }
        }
        private string flang16;
        [Size(2000)]
        public string lang16
        {
            get { return flang16; }
            set { SetPropertyValue(nameof(lang16), ref flang16, value); }
        }
        private string flang17;
        [Size(2000)]
        public string lang17
        {
            get { return flang17; }
            set { SetPropertyValue(nameof(lang17), ref flang17, value); }
        }
        private string flang18;
        [Size(2000)]
        public string lang18
        {
            get { return flang18; }
            set { SetPropertyValue(nameof(lang18), ref flang18, value); }
        }
        private string flang19;
        [Size(2000)]
        public string lang19
        {
            get { return flang19; }
            set { SetPropertyValue(nameof(lang19), ref flang19, value); }
        }
        private string flang20;
        /// <summary>
        /// The slots run to lang30 and stop. A text longer than 2000 characters does not fit any
        /// slot's column.
        /// </summary>
        [Size(2000)]
        public string lang20
        {
            get { return flang20; }
            set { SetPropertyValue(nameof(lang20), ref flang20, value); }
        }
        private string flang21;
        [Size(2000)]
        public string lang21
        {
            get { return flang21; }
            set { SetPropertyValue(nameof(lang21), ref flang21, value); }
        }
        private string flang22;
        [Size(2000)]
        public string lang22
        {
            get { return flang22; }
            set { SetPropertyValue(nameof(lang22), ref flang22, value); }
        }
        private string flang23;
        [Size(2000)]
        public string lang23
        {
            get { return flang23; }
            set { SetPropertyValue(nameof(lang23), ref flang23, value); }
        }
        private string flang24;
        [Size(2000)]
        public string lang24
        {
            get { return flang24; }
            set { SetPropertyValue(nameof(lang24), ref flang24, value); }
        }
        private string flang25;
        [Size(2000)]
        public string lang25
        {
            get { return flang25; }
            set { SetPropertyValue(nameof(lang25), ref flang25, value); }
        }
        private string flang26;
        [Size(2000)]
        public string lang26
        {
            get { return flang26; }
            set { SetPropertyValue(nameof(lang26), ref flang26, value); }
        }
        private string flang27;
        [Size(2000)]
        public string lang27
        {
            get { return flang27; }
            set { SetPropertyValue(nameof(lang27), ref flang27, value); }
        }
        private string flang28;
        [Size(2000)]
        public string lang28
        {
            get { return flang28; }
            set { SetPropertyValue(nameof(lang28), ref flang28, value); }
        }
        private string flang29;
        [Size(2000)]
        public string lang29
        {
            get { return flang29; }
            set { SetPropertyValue(nameof(lang29), ref flang29, value); }
        }
        private string flang30;
        [Size(2000)]
        public string lang30
        {
            get { return flang30; }
            set { SetPropertyValue(nameof(lang30), ref flang30, value); }
        }
        private string ftrankey;
        /// <summary>
        /// trankey is a separate 255-character column, not the key. Rows are found by guid.
        /// </summary>
        [Size(255)]
        public string trankey
        {
            get { return ftrankey; }
            set { SetPropertyValue(nameof(trankey), ref ftrankey, value); }
        }
        private string fpack;
        /// <summary>
        /// pack is capped at 255 characters like trankey.
        /// </summary>
        [Size(255)]
        public string pack
        {
            get { return fpack; }
            set { SetPropertyValue(nameof(pack), ref fpack, value); }
        }
        private int ftlevel;
        /// <summary>
        /// tlevel is a plain int with no default beyond 0 for new objects.
        /// </summary>
        public int tlevel
        {
            get { return ftlevel; }
            set { SetPropertyValue(nameof(tlevel), ref ftlevel, value); }
        }
    }
}

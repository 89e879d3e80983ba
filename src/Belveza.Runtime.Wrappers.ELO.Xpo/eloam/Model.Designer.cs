namespace Belveza.Runtime.Wrappers.ELO.Xpo.eloam {
    using System;
    using DevExpress.Xpo;
    using DevExpress.Data.Filtering;
    
    
    public class amoptions : XPLiteObject {
        
        private string foptval;
        
        private string fremark;
        
        private string foptblob;
        
        [Key()]
        [Persistent()]
        public CompoundKey1Struct CompoundKey1;
        
        public amoptions(Session session) : 
                base(session) {
        }
        
        public override void AfterConstruction() {
            base.AfterConstruction();
        }

        [Size(250)]
        public string optval {
            get {
                return foptval;
            }
            set {
                SetPropertyValue(nameof(optval), ref foptval, value);
            }
        }
        
        [Size(80)]
        public string remark {
            get {
                return fremark;
            }
            set {
                SetPropertyValue(nameof(remark), ref fremark, value);
            }
        }

        [Size(SizeAttribute.Unlimited)]
        public string optblob {
            get {
                return foptblob;
            }
            set {
                SetPropertyValue(nameof(optblob), ref foptblob, value);
            }
        }
        
        public struct CompoundKey1Struct {
            
            [Persistent("instancename")]
            public string instancename {get; set;}
            
            [Persistent("optid")]
            public int optid {get; set;}
        }
    }
    
    public class auditlog : XPLiteObject {
        
        private string fauditlogguid;
        
        private string fuserid;
        
        private int flogincode;
        
        private string flogindate;
        
        private string fremoteip;
        
        public auditlog(Session session) : 
                base(session) {
        }
        
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        [Key()]
        [Size(40)]
        
        public string auditlogguid {
            get {
                return fauditlogguid;
            }
            set {
                SetPropertyValue(nameof(auditlogguid), ref fauditlogguid, value);
            }
        }
        [Indexed("logincode;logindate", Name="ixloginucd")]
        public string userid {
            get {
                return fuserid;
            }
            set {
                SetPropertyValue(nameof(userid), ref fuserid, value);
            }
        }
        
        public int logincode {
            get {
                return flogincode;
            }
            set {
                SetPropertyValue(nameof(logincode), ref flogincode, value);
            }
        }
        [Size(16)]
        public string logindate {
            get {
                return flogindate;
            }
            set {
                SetPropertyValue(nameof(logindate), ref flogindate, value);
            }
        }
        [Size(60)]
        public string remoteip {
            get {
                return fremoteip;
            }
            set {
                SetPropertyValue(nameof(remoteip), ref fremoteip, value);
            }
        }
    }
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public static class ConnectionHelper {
        
        private static System.Type[] persistentTypes = new System.Type[] {typeof(amoptions), typeof(countinfo), typeof(ldapuserprops), typeof(sessionoption), typeof(ticketinfo), typeof(userdata), typeof(userrel), typeof(zldapdomains), typeof(pke), typeof(auditlog)};
        
        public static System.Type[] GetPersistentTypes() {
            System.Type[] result = new System.Type[persistentTypes.Length];
            System.Array.Copy(persistentTypes, result, persistentTypes.Length);
            return result;
        }

        public static string ConnectionString
        {
            get
            {
                return System.Configuration.ConfigurationManager.ConnectionStrings["dms-ix-004eloamcashpoint"].ConnectionString;
            }
        }
        
        public static void Connect(DevExpress.Xpo.DB.AutoCreateOption autoCreateOption, bool threadSafe = false) {
            if (threadSafe)
            {
                var connectionProvider = DevExpress.Xpo.XpoDefault.GetConnectionProvider(ConnectionString, autoCreateOption);
                var dict = new DevExpress.Xpo.Metadata.ReflectionDictionary();
                dict.GetDataStoreSchema(persistentTypes);
                DevExpress.Xpo.XpoDefault.DataLayer = new DevExpress.Xpo.ThreadSafeDataLayer(dict, connectionProvider);
            }
            else
            {
                DevExpress.Xpo.XpoDefault.DataLayer = DevExpress.Xpo.XpoDefault.GetDataLayer(ConnectionString, autoCreateOption);
            }
            DevExpress.Xpo.XpoDefault.Session = null;
        }
        
        public static DevExpress.Xpo.DB.IDataStore GetConnectionProvider(DevExpress.Xpo.DB.AutoCreateOption autoCreateOption) {
            return DevExpress.Xpo.XpoDefault.GetConnectionProvider(ConnectionString, autoCreateOption);
        }
        
        public static DevExpress.Xpo.DB.IDataStore GetConnectionProvider(DevExpress.Xpo.DB.AutoCreateOption autoCreateOption, out System.IDisposable[] objectsToDisposeOnDisconnect) {
            return DevExpress.Xpo.XpoDefault.GetConnectionProvider(ConnectionString, autoCreateOption, out objectsToDisposeOnDisconnect);
        }
        
        public static DevExpress.Xpo.IDataLayer GetDataLayer(DevExpress.Xpo.DB.AutoCreateOption autoCreateOption) {
            return DevExpress.Xpo.XpoDefault.GetDataLayer(ConnectionString, autoCreateOption);
        }
    }
    
    public class countinfo : XPLiteObject {
        
        private string fcounter;
        
        private int fstate;
        
        private int fcounterid;
        
        public countinfo(Session session) : 
                base(session) {
        }
        
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        
        [Key()]
        [Size(255)]
        public string counter {
            get {
                return fcounter;
            }
            set {
                SetPropertyValue(nameof(counter), ref fcounter, value);
            }
        }
        
        public int state {
            get {
                return fstate;
            }
            set {
                SetPropertyValue(nameof(state), ref fstate, value);
            }
        }
        
        public int counterid {
            get {
                return fcounterid;
            }
            set {
                SetPropertyValue(nameof(counterid), ref fcounterid, value);
            }
        }
    }
    
    public class ldapuserprops : XPLiteObject {
        
        private string fvalue1;
        
        private string fblobValue;
        
        [Key()]
        [Persistent()]
        public CompoundKey1Struct CompoundKey1;
        
        public ldapuserprops(Session session) : 
                base(session) {
        }
        
        public override void AfterConstruction() {
            base.AfterConstruction();
        }

        [Size(1024)]
        [Persistent("value")]
        public string value1 {
            get {
                return fvalue1;
            }
            set {
                SetPropertyValue(nameof(value1), ref fvalue1, value);
            }
        }
        [Size(SizeAttribute.Unlimited)]
        public string blobValue {
            get {
                return fblobValue;
            }
            set {
                SetPropertyValue(nameof(blobValue), ref fblobValue, value);
            }
        }
        
        public struct CompoundKey1Struct {
            
            [Persistent("userid")]
            public int userid {get; set;}
            
            [Persistent("name")]
            [Size(50)]
            public string name {get; set;}
        }
    }
}

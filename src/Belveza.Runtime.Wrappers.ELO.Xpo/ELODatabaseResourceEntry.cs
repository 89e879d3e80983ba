/*
 * Loads seed objects from JSON resources embedded in an assembly. GetEntries picks each resource
 * whose name contains ".systemData." and splits into three underscore parts, then resolves the
 * object type from the middle part. deserializeArray builds one instance per JSON object by
 * reflection: it copies matching fields, splits delimited strings into lists or arrays, and fills
 * list properties from related child resources by recursion. fromResource reads every resource
 * that either step uses.
 */
using DevExpress.Xpo;

using Newtonsoft.Json.Linq;

using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using Belveza.Utils;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public class ELODatabaseResourceEntry
    {
        public string DBName { get; set; }
        public string Key { get; set; }
        public string ObjType { get; set; }
 

        /// <summary>
        /// Objects must be casted from types of Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects
        /// </summary>
        public List<object> Objects { get; set; } = new List<object>();


        /// <summary>
        /// Objects must be casted from types of Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects
        /// </summary>
        public List<T> FilterObjects<T>()
        {
            // Returns a new list holding only the elements that are of type T, in stored order; a
            // null Objects list yields an empty list, not null.
            if (Objects!=null)
            {
                return Objects.OfType<T>().ToList();
            }
            return new List<T>(); 
        }

        /// <summary>
        /// Reads the named resource from ass as UTF-8 and parses it as a JSON array; a missing
        /// resource gives null, while text that is not an array makes JArray.Parse throw.
        /// </summary>
        static JArray fromResource(string resName, Assembly ass=null)
        {
            JArray ret = null;
            using (Stream def = ass.GetManifestResourceStream(resName))
            {
                if (def != null)
                {
                    using (StreamReader sdef = new StreamReader(def, Encoding.UTF8))
                    {
                        ret = JArray.Parse(sdef.ReadToEnd());                                             
                    }                    
                }
            }
            return ret;
        }

        /// <summary>
        /// Each element must be a JObject, as the loop casts it; each becomes a new targetType
        /// instance built by its parameterless constructor and appended to targetList, while
        /// resName and resNames let list properties locate their child resources.
        /// </summary>
        static void deserializeArray(IEnumerable array, Type targetType, IList targetList, string resName, List<string> resNames, Assembly ass)
        {
            foreach (JObject obj in array)
            {
                var it = Activator.CreateInstance(targetType);
                foreach (PropertyInfo prop in targetType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    var pt = prop.PropertyType;
                    var listType = pt.GetGenericListType(excludeArray: true);
                    Type listItemType = null;
                    var isArray = pt.IsArray;
                    JArray dependentArray = null;
                    string depResName = null;
                    if (listType != null)
                    {
                        listItemType = pt.GetGenericListItemType(excludeArray: true);
                        // For a parent ending in k1_Foo_db1.json and items of type Bar, this keeps
                        // the parent name up to its last underscore and appends Bar, so the first
                        // resource starting with ...k1_Foo_Bar is used.
                        var litResNamePart = resName.Substring(0, resName.LastIndexOf("_")) + "_" + listItemType.Name;
                        depResName = resNames.FirstOrDefault(i => i.StartsWith(litResNamePart));
                        if (!string.IsNullOrEmpty(depResName))
                        {
                            dependentArray = fromResource(depResName, ass);
                        }

                    }

                    if (dependentArray != null)
                    {
                        // Child rows go into the list this property already holds on the new
                        // instance; nothing is assigned here, and an empty child array leaves the
                        // list untouched.
                        var targetL = prop.GetValue(it) as IList;
                        if (dependentArray.Count > 0)
                        {
                            ///filter
                            JObject firstObj = dependentArray[0] as JObject;
                            var availableProps = firstObj.Properties().Select(i => i.Name).ToList();
                            // GUID is tried before ID; a key counts only if targetType has that
                            // property and the first child row has a field ending in the same
                            // name, and the loop stops at the first key whose parent value is not
                            // null.
                            var possibleKeys = new string[] { "GUID", "ID" };
                            foreach (var item in possibleKeys)
                            {
                                var foreignKeyProp = targetType.GetProperty(item, BindingFlags.Public | BindingFlags.Instance);
                                var keyProp = availableProps.FirstOrDefault(i => i.EndsWith(item));
                                if (foreignKeyProp != null && keyProp != null)
                                {
                                    var matchValue = obj.Value<object>(foreignKeyProp.Name);
                                    if (matchValue != null)
                                    {
                                        // Only child rows whose key field equals the parent's
                                        // value are kept, and the recursion uses the child
                                        // resource name, so their own lists resolve from it.
                                        var linkedObjs = dependentArray.Where(i => matchValue.Equals(i.Value<object>(keyProp)));
                                        deserializeArray(linkedObjs, listItemType, targetL, depResName, resNames, ass);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a child resource, a property is set only when the JSON object
                        // has a field of exactly its name; otherwise it keeps its default.
                        if (obj.ContainsKey(prop.Name))
                        {
                            var value = obj.GetValue(prop.Name);
                            if (isArray || listType != null)
                            {
                                // A value given as a JSON array is not copied; only delimited
                                // strings fill list or array properties.
                                if (value is JArray dependent)
                                {
                                }
                                else
                                {
                                    var separator = ";";
                                    var val =value.Value<string>();
                                    //if a separate list is used!
                                    if (!string.IsNullOrEmpty(val))
                                    {
                                        // A sibling field such as Tags.Separator replaces the
                                        // default semicolon; with the default, "A;B;C" gives three
                                        // items.
                                        if (obj.ContainsKey(prop.Name + ".Separator"))
                                        {
                                            separator = obj[prop.Name + ".Separator"].Value<string>();
                                        }
                                        var items = val.Split(new string[] { separator }, StringSplitOptions.None);
                                        var enumType = listItemType ?? pt.GetElementType();
                                        var targetArray = Array.CreateInstance(enumType, items.Length);
                                        for (int i = 0; i < items.Length; i++)
                                        {
                                            // Enum items are parsed by Enum.Parse and others
                                            // converted by Convert.ChangeType; an item that cannot
                                            // be converted throws.
                                            targetArray.SetValue(enumType.IsEnum ? Enum.Parse(enumType, items[i]) : Convert.ChangeType(items[i],enumType), i);
                                        }

                                        // Array properties get the array itself, and list
                                        // properties get a List of the item type built from it.
                                        prop.SetValue(it, isArray ? targetArray : Activator.CreateInstance(typeof(List<>).MakeGenericType(enumType), targetArray));
                                    }
                                }
                            }
                            else
                            {
                                prop.SetValue(it, value.ToObject(prop.PropertyType));
                            }
                        }
                    }


                }
                targetList.Add(it);
            }
        }

        /// <summary>
        /// Keys are compared case-insensitively, so a later resource with the same key replaces the
        /// earlier entry; refType only chooses the assembly searched, defaulting to this class's
        /// own.
        /// </summary>
        public static  Dictionary<string, ELODatabaseResourceEntry> GetEntries(Type refType=null)
        {

         
            Dictionary<string, ELODatabaseResourceEntry> ret = new Dictionary<string, ELODatabaseResourceEntry>(StringComparer.CurrentCultureIgnoreCase);
            string sysDataPart = ".systemData.";
            
            if (refType == null) refType = typeof(ELODatabaseResourceEntry);

            Assembly objAss = typeof(ELORepositoryNode).Assembly;
            string objNS = typeof(ELORepositoryNode).Namespace;

            var refNames = refType.Assembly.GetManifestResourceNames().Where(i => i.Contains(sysDataPart)).ToList();

            foreach (string item in refNames)
            {
                // From .systemData.k1_Foo_db1.json the extension is dropped, giving key k1, object
                // type Foo and DBName db1; names with any other part count are skipped.
                var name = item.Substring(item.IndexOf(sysDataPart)+sysDataPart.Length);
                var nameRaw = Path.GetFileNameWithoutExtension(name);
                var nameParts = nameRaw.Split('_');
                
                if (nameParts.Length == 3)
                {
                    string key = nameParts[0];
                    string completeID = nameParts[nameParts.GetUpperBound(0)];                    
                    string objName = nameParts[1];
                    string fullObjName = objNS + "." + objName;
                    // The type is looked up by exact name in ELORepositoryNode's namespace and
                    // assembly; if it is absent or the resource is missing, no entry is made.
                    var objType = objAss.GetType(fullObjName);
                    JArray def = fromResource(item, refType.Assembly);
                    if (def != null && objType!=null)
                    {                       
                        var entry = new ELODatabaseResourceEntry();
                        entry.DBName = completeID;
                        entry.ObjType = objName;
                        entry.Key= key;
                        ret[key] = entry;
                        deserializeArray(def, objType, entry.Objects, item, refNames, refType.Assembly);
                        
                    }                                      
                }
            }

            return ret;
        }


    }
}

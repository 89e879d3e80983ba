// Stands in for ELO's Index Server client library (EloixClient): plain data classes with the members this wrapper uses.
using System.Collections.Generic;

namespace EloixClient.IndexServer;

public class Sord
{
    public int id { get; set; }
    public string guid { get; set; }
    public string name { get; set; }
    public string desc { get; set; }
    public int kind { get; set; }
    public int type { get; set; }
    public int mask { get; set; }
    public string maskName { get; set; }
    public int parentId { get; set; }
    public string[] parentIds { get; set; }
    public string acl { get; set; }
    public AclItem[] aclItems { get; set; }
    public int access { get; set; }
    public int ownerId { get; set; }
    public int lockId { get; set; }
    public int childCount { get; set; }
    public int histCount { get; set; }
    public bool deleted { get; set; }
    public string delDateIso { get; set; }
    public string XDateIso { get; set; }
    public string IDateIso { get; set; }
    public string TStamp { get; set; }
    public string spaceGuid { get; set; }
    public string referenceId { get; set; }
    public string externalId { get; set; }
    public string confidentiality { get; set; }
    public int doc { get; set; }
    public DocVersion docVersion { get; set; }
    public ObjKey[] objKeys { get; set; }
    public ArcPath[] refPaths { get; set; }
    public SordDetails details { get; set; }
    public ReplSet replSet { get; set; }
    public IDictionary<string, IList<IDictionary<string, IndexValue>>> aspects { get; set; }
}

public class SordDetails
{
    public int encryptionSet { get; set; }
}

public class ObjKey
{
    public int id { get; set; }
    public string name { get; set; }
    public string[] data { get; set; }
}

public class ReplSet
{
    public int objId { get; set; }
    public int[] dw { get; set; }
    public int[] dwSync { get; set; }
    public string TStamp { get; set; }
    public string TStampSync { get; set; }
    public string combiGuid { get; set; }
}

public class SordLink
{
    public string id { get; set; }
    public string linkId { get; set; }
    public bool permanent { get; set; }
}

public enum SordTypeEnum
{
}

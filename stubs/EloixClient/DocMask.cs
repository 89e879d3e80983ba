// Stands in for ELO's Index Server client library (EloixClient): plain data classes with the members this wrapper uses.
namespace EloixClient.IndexServer;

public class DocMask
{
    public int id { get; set; }
    public string name { get; set; }
    public string guid { get; set; }
    public string index { get; set; }
    public string barcode { get; set; }
    public int flowId { get; set; }
    public int flowId2 { get; set; }
    public string acl { get; set; }
    public string DAcl { get; set; }
    public int DKind { get; set; }
    public int DPath { get; set; }
    public int dataOrganisation { get; set; }
    public int sordType { get; set; }
    public string nameTranslationKey { get; set; }
    public string TStamp { get; set; }
    public DocMaskLine[] lines { get; set; }
}

public class DocMaskLine
{
    public int id { get; set; }
    public int maskId { get; set; }
    public string name { get; set; }
    public string key { get; set; }
    public int type { get; set; }
    public int min { get; set; }
    public int max { get; set; }
    public string defaultValue { get; set; }
    public string acl { get; set; }
    public string serverScriptName { get; set; }
    public string validateExpression { get; set; }
    public string nameTranslationKey { get; set; }
    public string commentTranslationKey { get; set; }
    public int[] allowedMaskIdsForKeywordingRelation { get; set; }
}

public class MaskName
{
    public int id { get; set; }
    public string name { get; set; }
    public string guid { get; set; }
    public bool documentMask { get; set; }
    public bool folderMask { get; set; }
    public bool searchMask { get; set; }
    public bool barcodeMask { get; set; }
    public bool region { get; set; }
    public int dataOrganisation { get; set; }
    public string packageName { get; set; }
}

public class AspectAssoc
{
    public string name { get; set; }
    public int aspectId { get; set; }
    public string translationKey { get; set; }
    public Cardinality cardinality { get; set; }
    public string acl { get; set; }
}

public enum Cardinality
{
}

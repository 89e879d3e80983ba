/*
 * Maps the savedviews table, named explicitly through Persistent, as an XPO object keyed by viewid
 * and indexed by user. It stores a view name, a definition of up to 4000 characters and a
 * timestamp. The string fields start as empty strings, so a new object holds no nulls until a
 * caller assigns one.
 */
using DevExpress.Xpo;

namespace Belveza.Runtime.Wrappers.ELO.Xpo;

[Persistent("savedviews")]
public class savedviews(Session session) : XPLiteObject(session)
{
    private int fviewid;

    /// <summary>
    /// Key(false) turns off key generation, and no save hook fills it. Callers must set a unique
    /// viewid before saving.
    /// </summary>
    [Key(false)]
    public int viewid
    {
        get => fviewid;
        set => SetPropertyValue(nameof(viewid), ref fviewid, value);
    }

    private int fuserid;

    /// <summary>
    /// The non-unique index ixsavedviewsuser supports fetching all views of one user.
    /// </summary>
    [Indexed(Name = "ixsavedviewsuser")]
    public int userid
    {
        get => fuserid;
        set => SetPropertyValue(nameof(userid), ref fuserid, value);
    }

    private string fviewname = string.Empty;

    [Size(255)]
    public string viewname
    {
        get => fviewname;
        set => SetPropertyValue(nameof(viewname), ref fviewname, value);
    }

    private string fdefinition = string.Empty;

    [Size(4000)]
    public string definition
    {
        get => fdefinition;
        set => SetPropertyValue(nameof(definition), ref fdefinition, value);
    }

    private string ftstamp = string.Empty;

    [Size(20)]
    public string tstamp
    {
        get => ftstamp;
        set => SetPropertyValue(nameof(tstamp), ref ftstamp, value);
    }
}

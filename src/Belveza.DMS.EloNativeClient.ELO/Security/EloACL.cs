using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Belveza.DMS.EloNativeClient.ELO.Security;

/// <summary>
/// An ELO ACL string read as its list of entries. An entry is a decimal id followed by its right letters
/// ("75PYJA": id 75 with rights PYJA). Entries follow one another, '+' between them; an entry led by '-'
/// names a key id instead of a user or group id ("2+3R-7A").
/// </summary>
public class EloACL : List<EloACE>
{
    private static readonly Regex EntryPattern = new Regex(@"\G([+-]?)(\d+)([A-Za-z]*)");

    public EloACL(string aclString)
    {
        string text = aclString.Trim();
        int position = 0;
        while (position < text.Length)
        {
            Match match = EntryPattern.Match(text, position);
            if (!match.Success)
                throw new FormatException("Invalid ELO ACL string: " + aclString);

            int id = int.Parse(match.Groups[2].Value);
            bool isKey = match.Groups[1].Value == "-";
            Add(new EloACE(isKey ? -1 : id, isKey ? id : -1, match.Groups[3].Value));
            position += match.Length;
        }
    }

    public void SortByUserId()
    {
        EloACE[] sorted = this.OrderBy(ace => ace.UserID).ThenBy(ace => ace.KeyID).ToArray();
        Clear();
        AddRange(sorted);
    }

    public override string ToString()
    {
        var text = new StringBuilder();
        foreach (EloACE ace in this)
        {
            if (ace.KeyID >= 0)
                text.Append('-').Append(ace.KeyID);
            else
                text.Append(text.Length > 0 ? "+" : "").Append(ace.UserID);
            text.Append(ace.Rights);
        }
        return text.ToString();
    }
}

/// <summary>One entry of an ELO ACL: a user or group id, or a key id (the other one is -1), with its right letters.</summary>
public class EloACE(int userId, int keyId, string rights)
{
    public int UserID { get; } = userId;
    public int KeyID { get; } = keyId;
    public string Rights { get; } = rights;
}

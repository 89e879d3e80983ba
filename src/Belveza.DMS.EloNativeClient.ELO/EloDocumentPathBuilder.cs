using System;
using System.IO;

namespace Belveza.DMS.EloNativeClient.ELO;

/// <summary>
/// Builds the path of a document file below its storage path (without extension).
/// The file is named after the document id in 8 hex digits. ScatterToSubDir puts it into a folder per 1024 ids
/// (id bits 10..24), ScatterToDateDir into a folder above that (id bits 25 and up): both together are Scatter15_15_10.
/// SCATTER_MD5 puts it into two folders named after the first four hex digits of its MD5.
/// </summary>
public class EloDocumentPathBuilder
{
    [Flags]
    public enum ScatterInfo
    {
        ScatterToDateDir = 1,
        ScatterToSubDir = 2,
        Scatter15_15_10 = ScatterToDateDir | ScatterToSubDir,
        SCATTER_MD5 = 4
    }

    public string BuildPath(int docId, ScatterInfo scatterInfo, string md5 = null)
    {
        string path = docId.ToString("X8");

        if (scatterInfo == ScatterInfo.SCATTER_MD5)
            return Path.Combine(md5.Substring(0, 2), md5.Substring(2, 2), path);

        if (scatterInfo.HasFlag(ScatterInfo.ScatterToSubDir))
            path = Path.Combine(((docId >> 10) & 0x7FFF).ToString("X4"), path);
        if (scatterInfo.HasFlag(ScatterInfo.ScatterToDateDir))
            path = Path.Combine((docId >> 25).ToString("X2"), path);

        return path;
    }
}

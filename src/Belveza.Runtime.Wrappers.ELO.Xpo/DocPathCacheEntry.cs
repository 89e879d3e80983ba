/*
 * Keeps the document, preview, full-text and thumbnail paths of one elodmpath, exposed read-only;
 * the parameterless constructor leaves all four null.
 */
using Belveza.Runtime.Wrappers.ELOIndexServerBS;

using System;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public  class DocPathCacheEntry
    {
        private string m_docPath = null;
        private string m_fullTextPath = null;
        private string m_previewPath = null;
        private string m_thumbnailPath = null;

        public DocPathCacheEntry() { }

        /// <summary>
        /// Copies fullpath as given; preview and thumbnail take previewpath, and full text takes
        /// ftpath, each falling back to the document path when its source is null or empty.
        /// </summary>
        public DocPathCacheEntry(elodmpath path)
        {
            m_docPath = path.fullpath
                ;
            if (!String.IsNullOrEmpty(path.previewpath))
                m_previewPath = path.previewpath;
            else
                m_previewPath = m_docPath;

            if (!String.IsNullOrEmpty(path.ftpath))
                m_fullTextPath = path.ftpath;
            else
                m_fullTextPath = m_docPath;

            if (!String.IsNullOrEmpty(path.previewpath))
                m_thumbnailPath = path.previewpath;
            else
                m_thumbnailPath = m_docPath;

        }

        public string DocPath { get { return m_docPath; } }
        public string PreviewPath { get { return m_previewPath; } }
        public string FullTextPath { get { return m_fullTextPath; } }
        public string ThumbnailPath { get { return m_thumbnailPath; } }
    }
}

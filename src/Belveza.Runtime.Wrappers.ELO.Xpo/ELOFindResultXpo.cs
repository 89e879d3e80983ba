/*
 * Pages through an XPCollection of objekte rows as an ELOFindResult. Populate replaces Nodes with
 * up to one page of ELORepositoryNodeXpo wrappers, updates MoreResults, and keeps an enumerator
 * and the next index so a call continuing from the last page reads on without skipping again.
 */
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;

using DevExpress.Xpo;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
    public class ELOFindResultXpo : ELOFindResult, IDisposable
    {

        private XPCollection<objekte> m_objCollection = null;
        private IEnumerator<objekte> m_enuObjColl = null;
        private int m_totalIndex = 0;
        private ELOIXWrapperXpo m_wrapper = null;
        #region Constructor
        public ELOFindResultXpo(XPCollection<objekte> coll, ELOFindOptions findOptions,ELOIXWrapperXpo wrapper)
        {
          
            m_objCollection = coll;
            m_wrapper = wrapper;            
            this.FindOptions = findOptions;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes and clears the collection, so Collection returns null afterwards, then disposes
        /// the base result.
        /// </summary>
        public void Dispose()
        {
            if (m_objCollection != null)
            {
                m_objCollection.Dispose();
                m_objCollection = null;
            }
            base.Dispose();
        }
        #endregion


        public XPCollection<objekte> Collection { get { return m_objCollection; } }
        internal void Populate(int startIndex = 0, int cnt = -1)
        {
            // A cnt of -1 means FindOptions.FindStep; any other negative count fills nothing.
            if (cnt == -1) cnt = this.FindOptions.FindStep;
            this.Nodes.Clear();
            // With 25 rows and a step of 10, Populate(0) fills rows 0 to 9 and sets m_totalIndex
            // to 10; Populate(10) then reuses that enumerator, while any other start restarts it
            // with Skip.
            if (startIndex != m_totalIndex)
            {
                m_enuObjColl = m_objCollection.Skip(startIndex).GetEnumerator();    
            }
            
            if (m_enuObjColl == null)
            {
                m_enuObjColl = m_objCollection.GetEnumerator();
            }
            var tofill = Math.Max(0, cnt);
            while (this.Nodes.Count < tofill && m_enuObjColl.MoveNext() )
            {
                this.Nodes.Add(new ELORepositoryNodeXpo(m_enuObjColl.Current, m_wrapper));
            }
            this.MoreResults = m_objCollection.Count > startIndex + Nodes.Count;
            m_totalIndex = startIndex + this.Nodes.Count;
        }

    }
}

/*
 * Pairs a list of document entities with a record count.
 */
using System.Collections.Generic;
using COSystemLib.Base;

namespace KnowledgeManagerLib.Entity
{
    public class DocumentList
    {
        private int _Count;
        /// <summary>
        /// 总记录数
        /// </summary>
        public int Count
        {
            // Count is set on its own and is not derived from List, so it can hold the total
            // record count while List holds fewer items.
            get { return _Count; }
            set { _Count = value; }
        }
        private NSList<DocumentEntity> _List;

        public NSList<DocumentEntity> List
        {
            get { return _List; }
            set { _List = value; }
        }
        

    }
}

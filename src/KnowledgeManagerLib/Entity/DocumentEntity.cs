/*
 * Holds one document's fields for display, including counts and a tag-free summary derived from
 * Content.
 */
using System;
using COSystemLib.Base;

namespace KnowledgeManagerLib.Entity
{
    public class DocumentEntity : COSystemLib.Base.NSEntityBase
    {
        private string _DocCode;

        /// <summary>
        /// Backed by an explicit field, unlike the auto-properties below; it has no extra logic.
        /// </summary>
        public string DocCode
        {
            get { return _DocCode; }
            set { _DocCode = value; }
        }
        private string _Title;
        public string PrecinctID { get; set; }

        public string PrecinctName { get; set; }

        public int ClassID { get; set; }

        public string ClassName { get; set; }

        public string ChiefRelateUserName { get; set; }

        public string SendOrg { get; set; }
        public string Content { get; set; }
        public string SendUserName { get; set; }
        public DateTime SendDate { get; set; }
        
        public DateTime CreateDate { get; set; }
       
        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }
        /// <summary>
        /// 文档ID
        /// </summary>
        public long DocumentID
        {
            // Read-only alias for the ID inherited from NSEntityBase.
            get { return this.ID; }

        }

        public string Summary
        {
            // Removes anything between angle brackets, so "<p>Hi <b>there</b></p>" gives "Hi
            // there". A null Content makes Regex.Replace throw ArgumentNullException.
            get { return System.Text.RegularExpressions.Regex.Replace(Content, "<[^>]*>", ""); }
            
        }

        /// <summary>
        /// 访问人数
        /// </summary>
        public int ReadCount { get; set; }
        /// <summary>
        /// 评论数
        /// </summary>
        public int CommentNum { get; set; }
        /// <summary>
        /// 阅读数
        /// </summary>
        public int ReadNum { get; set; }
        /// <summary>
        /// 我的阅读数
        /// </summary>
        public int MyReadNum { get; set; }
        /// <summary>
        /// 摘要
        /// </summary>
        public string ZhaiYao { get; set; }
    }
}

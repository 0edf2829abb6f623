namespace KnowledgeManagerLib
{
    /// <summary>
    /// 实体类开始
    /// </summary>
   public class KnowledgeDocumentEntity
    {
        /// <summary>
        /// 知识文档编号
        /// </summary>
       private string knowledgeCode;
       /// <summary>
       /// 目录
       /// </summary>
       private string catalog;
       /// <summary>
       /// 标题
       /// </summary>
       private string title;
       /// <summary>
       /// 关键字
       /// </summary>
       private string keyword;
       /// <summary>
       /// 用户ID
       /// </summary>
       private string userID;
       /// <summary>
       /// 内容
       /// </summary>
       private string content;
       /// <summary>
       /// 类型
       /// </summary>
       private string typeId;
       /// <summary>
       /// 附件地址
       /// </summary>
       private long fileId;
       /// <summary>
       /// 事业部
       /// </summary>
       private string precinctid;
       /// <summary>
       /// 有效期开始
       /// </summary>
       private string effectiveBeginDate;
       /// <summary>
       /// 有效期结束
       /// </summary>
       private string effectiveEndDate;
       /// <summary>
       /// 知识文档状态（Q[未提交]/C[评审中]/P[已发布]/S[禁用]/H[退回]）
       /// </summary>
       private string knowledgeStatus;
       /// <summary>
       /// 是否开启有效期（0[否]/1[是]）
       /// </summary>
       private string isEffective;
       /// <summary>
       /// 摘要
       /// </summary>
       private string summary;
       /// <summary>
       /// 知识文档发布通知
       /// </summary>
       private string noticeUserName;
       /// <summary>
       /// 知识文档发布通知人ID
       /// </summary>
       private string noticeUserID;
       #region 实创建属性
       /// <summary>
       /// 知识文档编号
       /// </summary>
       public string KnowledgeCode
       {
           // Every string property passes its value straight through with no trimming or
           // validation, and stays null until set.
           get { return this.knowledgeCode; }
           set { this.knowledgeCode = value; }
       }
        /// <summary>
        /// 目录
        /// </summary>
       public string Catalog
       {
           get { return this.catalog; }
           set { this.catalog = value; }
       }
       /// <summary>
       /// 标题
       /// </summary>
       public string Title
       {
           get { return this.title; }
           set { this.title = value; }
       }
       /// <summary>
       /// 关键字
       /// </summary>
       public string Keyword
       {
           get { return this.keyword; }
           set { this.keyword = value; }
       }
        /// <summary>
        /// 用户ID
        /// </summary>
       public string UserID
       {
           get { return this.userID; }
           set { this.userID = value; }
       }
       /// <summary>
       /// 内容
       /// </summary>
       public string Content
       {
           get { return this.content; }
           set { this.content = value; }
       }
        /// <summary>
        /// 类型
        /// </summary>
       public string TypeId
       {
           get { return this.typeId; }
           set { this.typeId = value; }
       }
       /// <summary>
       /// 附件地址
       /// </summary>
       public long FileId
       {
           // This is a long, so an entity that was never given an attachment reports 0 rather than
           // null.
           get { return this.fileId; }
           set { this.fileId = value; }
       }
       /// <summary>
       /// 事业部
       /// </summary>
       public string Precinctid
       {
           get { return this.precinctid; }
           set { this.precinctid = value; }
       }
       /// <summary>
       /// 有效期开始
       /// </summary>
       public string EffectiveBeginDate
       {
           // Dates are kept as unparsed strings. Nothing here checks their format or that the
           // begin date comes before the end date.
           get { return this.effectiveBeginDate; }
           set { this.effectiveBeginDate = value; }
       }
       /// <summary>
       /// 知识文档状态（Q[未提交]/C[评审中]/P[已发布]/S[禁用]/H[退回]）
       /// </summary>
       public string KnowledgeStatus
       {
           // The setter takes any string. The Q/C/P/S/H codes listed above are not checked here,
           // and an unset status stays null.
           get { return this.knowledgeStatus; }
           set { this.knowledgeStatus = value; }
       }
       /// <summary>
       /// 有效期结束
       /// </summary>
       public string EffectiveEndDate
       {
           get { return this.effectiveEndDate; }
           set { this.effectiveEndDate = value; }
       }
       /// <summary>
       /// 是否开启有效期（0[否]/1[是]）
       /// </summary>
       public string IsEffective
       {
           // Held as the text "0" or "1" rather than a bool, so callers must compare against those
           // strings. This property does not check the value.
           get { return isEffective; }
           set { isEffective = value; }
       }
       /// <summary>
       /// 摘要
       /// </summary>
       public string Summary
       {
           get { return summary; }
           set { summary = value; }
       }
       /// <summary>
       /// 知识文档发布通知
       /// </summary>
       public string NoticeUserName
       {
           get { return this.noticeUserName; }
           set { this.noticeUserName = value; }
       }
       /// <summary>
       /// 知识文档发布通知人ID
       /// </summary>
       public string NoticeUserID
       {
           // This is set separately from NoticeUserName, and nothing here keeps the id and the
           // name matched.
           get { return this.noticeUserID; }
           set { this.noticeUserID = value; }
       }
        #endregion
    }
}

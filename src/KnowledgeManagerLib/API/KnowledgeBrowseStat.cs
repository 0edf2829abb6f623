/*
 * Records each time a user reads a knowledge document, in one SQL batch. The batch creates or
 * increments the user's row in Knowledge_BrowseStat, then increments the document's reply column.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using COSystemLib.Base;

using COSystemLib;
using COSystemLib.Ado;

namespace KnowledgeManagerLib
{
    /// <summary>
    /// 知识库访问类
    /// </summary>
    public class KnowledgeBrowseStat : COSystemLib.BusinessBase
    {
        /// <summary>
        /// The table name is passed to BusinessBase, but read names its tables directly in SQL.
        /// </summary>
        public KnowledgeBrowseStat()
            : base("Knowledge_BrowseStat")
        {
        }

        /// <summary>
        /// 记录一次阅读
        /// </summary>
        public int read(string konwledgeId, string userId)
        {
            // Both IDs are cleaned to integers before concatenation. The count picks the branch:
            // for user 7 reading document 3 for the first time, the batch inserts (3,7,1); on
            // later reads ReadCount grows by 1. Knowledge_Document.reply rises by 1 on every call.
            // Both branches set @returncode to 100, replacing the initial -1000.
            string cmdText = " DECLARE @all int \n DECLARE @returncode int \n DECLARE @konwledgeId bigint \n DECLARE @userId bigint \n SELECT @konwledgeId = "
                + SqlIdList.Clean(konwledgeId) + ",@userId = " + SqlIdList.Clean(userId) + ",@returncode = -1000\n " +
                " select @all=count(*) from Knowledge_BrowseStat where knowledgeid=@konwledgeId and userid=@userId \n" +
                " if(@all=0) begin \n insert into Knowledge_BrowseStat(KnowledgeID,UserID,ReadCount) values(@konwledgeId,@userId,1) \n SELECT @returncode=100 \n end" +
                " ELSE begin \n update Knowledge_BrowseStat set readcount = readcount+1 where knowledgeid= @konwledgeId and userid=@userId \n SELECT @returncode=100 \n end" +
                " \n update Knowledge_Document set reply = reply+1 where knowledgeid= @konwledgeId \n SELECT returncode=@returncode";
            DataTable dt = new DataTable();

            COSystemLib.Base.ReturnCode ret = DataSource.Query(cmdText, null, dt);

            // On success the code becomes the 100 from the result row; on failure the ReturnCode
            // is returned without calling PopMsg, unlike the delete methods.
            if (ret.Code > 0)
            {
                ret.Code = Convert.ToInt32(dt.Rows[0]["returncode"].ToString());
            }
            return ret.Code;
        }
    }
}

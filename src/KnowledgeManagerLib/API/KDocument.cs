/*
 * Reads and writes the Knowledge_Document table through BusinessBase. getMaxBusinessId queries the
 * highest KnowledgeID for a given code. add, update and delete each queue values or conditions on
 * the shared base.Parameters and then call base.submit with the operation type. Because the
 * parameters are instance state, they must be added before submit on the same instance.
 */
using System;
using System.Data;

using COSystemLib.Base;

using COSystemLib;
using COSystemLib.Ado;

namespace KnowledgeManagerLib
{
    /// <summary>
    /// 知识文档主表访问类
    /// </summary>
    public class KDocument : COSystemLib.BusinessBase
    {
        /// <summary>
        /// The table name "Knowledge_Document" is kept in TableName, which getMaxBusinessId puts
        /// into its SQL.
        /// </summary>
        public KDocument()
            : base("Knowledge_Document")
		{
		}

        /// <summary>
        /// 获取一知识点 ID号
        /// </summary>
        /// <returns></returns>
        public long getMaxBusinessId(string knowledgeCode)
        {
            // MAX with no GROUP BY always returns exactly one row, and ISNULL turns a code with no
            // documents into 0.
            string cmdText = " SELECT ISNULL(MAX(KnowledgeID),0) AS MaxID " +
                " FROM "+this.TableName+" WHERE KnowledgeCode = @KnowledgeCode";
            ParameterList pl = new ParameterList();
            pl.addParameter("@KnowledgeCode", SqlDbType.VarChar, 50, knowledgeCode);

            DataTable dt = new DataTable();
            DataSource.Query(cmdText, pl, dt);
            // An aggregate query returns one row, so this fallback to the base's parameterless
            // getMaxBusinessId is reached only when dt comes back with no rows.
            if (dt == null || dt.Rows.Count <= 0)
            {
                return getMaxBusinessId();
            }
            else
            {
                
                // Reads the single MaxID column, for example 0 when no document has this code.
                return Convert.ToInt64(dt.Rows[0].ItemArray[0]);
            }
        }

        //----------------------- 新增、修改和删除 ---------------------------
        public int add(string knowledgeCode, string knowledgeCatalog, 
         string title, 
            string keyword, string userID, string content, string reply)
        {
            // The new KnowledgeID comes from the base's parameterless getMaxBusinessId plus one,
            // not from the per-code overload above; if the base returns 41, the new ID is 42.
            long maxId = this.getMaxBusinessId()+1; 
            base.Parameters.addParameter("@knowledgeID", maxId);
            // Only knowledgeCode goes through CNullToStr; the other strings are passed as given.
            base.Parameters.addParameter("@knowledgeCode", PublicFuction.CNullToStr(knowledgeCode));
            base.Parameters.addParameter("@knowledgeCatalog", knowledgeCatalog);
            base.Parameters.addParameter("@title", title);
            base.Parameters.addParameter("@keyword", keyword);
            base.Parameters.addParameter("@userID", userID);
            // The creation time is the server's current local time, formatted as a string by
            // CDateToStr.
            base.Parameters.addParameter("@createDate", PublicFuction.CDateToStr(DateTime.Now));
            base.Parameters.addParameter("@content", content);
            base.Parameters.addParameter("@reply", reply);
            return base.submit(OperatorType.Insert);
        }
		
        // 删除
        public int delete(long Id)
        {
            // Id is a long, so the concatenated condition can only contain digits and an optional
            // sign.
            base.Parameters.addConditions("AND", "ID=" + Convert.ToString(Id));
            return base.submit(OperatorType.Delete);
        }

        // 修改
        public int update(string knowledgeCode, string knowledgeCatalog, 
          string title,  
            string keyword, string updateUserID, string content, string reply, long id)
        {
            base.Parameters.addParameter("@knowledgeCode", knowledgeCode);
            base.Parameters.addParameter("@knowledgeCatalog", knowledgeCatalog);
            base.Parameters.addParameter("@title", title);
            base.Parameters.addParameter("@keyword", keyword);
            base.Parameters.addParameter("@updateUserID", updateUserID);
            // update sets updateUserID and updateDate instead of the creation fields set by add;
            // the row is chosen by the ID condition below.
            base.Parameters.addParameter("@updateDate", PublicFuction.CDateToStr(DateTime.Now));
            base.Parameters.addParameter("@content", content);
            base.Parameters.addParameter("@reply", reply);
            base.Parameters.addConditions("AND", "ID=" + Convert.ToString(id));
            return base.submit(OperatorType.Update);
        }

    }
}

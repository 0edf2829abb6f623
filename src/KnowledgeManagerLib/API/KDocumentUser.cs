/*
 * Writes rows of the Knowledge_DocumentUser table, which ties a knowledge document to a user with
 * a type and share step. Each method queues values or an ID condition on the shared
 * base.Parameters and then calls base.submit with the matching operation.
 */
using System;

using COSystemLib.Base;

using COSystemLib;
using COSystemLib.Ado;

namespace KnowledgeManagerLib
{
    /// <summary>
    /// 知识文档用户表访问类
    /// </summary>
    public class KDocumentUser : COSystemLib.BusinessBase
    {
        /// <summary>
        /// "Knowledge_DocumentUser" is the table that BusinessBase.submit writes to.
        /// </summary>
        public KDocumentUser()
            : base("Knowledge_DocumentUser")
		{
		}
        //----------------------- 新增、修改和删除 ---------------------------
        public int add(string knowledgeID, string userID,
        string type, string shareStep)
        {

            // The values are passed to submit as strings, with no conversion done here.
            base.Parameters.addParameter("@knowledgeID", knowledgeID);
            base.Parameters.addParameter("@userID", userID);
            base.Parameters.addParameter("@type", type);
            base.Parameters.addParameter("@shareStep", shareStep);

            return base.submit(OperatorType.Insert);
        }
		
        // 删除
        public int delete(long Id)
        {
            // Id is a long, so the condition text holds only a number.
            base.Parameters.addConditions("AND", "ID=" + Convert.ToString(Id));
            return base.submit(OperatorType.Delete);
        }

        // 修改
        public int update(string knowledgeID, string userID,
       string type, string shareStep, long id)
        {
            base.Parameters.addParameter("@knowledgeID", knowledgeID);
            base.Parameters.addParameter("@userID", userID);
            base.Parameters.addParameter("@type", type);
            base.Parameters.addParameter("@shareStep", shareStep);
            // The ID condition limits the update to a single row, and all four values are
            // overwritten.
            base.Parameters.addConditions("AND", "ID=" + Convert.ToString(id));
            return base.submit(OperatorType.Update);
        }

    }
}

/*
 * Manages Build category permissions in the same way as the document links. Reads and add call
 * stored procedures. add sends the permission type, the layer and the current SystemUsers.UserID
 * along with the ID list. delete removes rows from the category permission table by a cleaned list
 * of integer IDs.
 */
using System;
using System.Data;

using COSystemLib;
using COSystemLib.Base;
using COSystemLib.Ado;
using System.Data.SqlClient;

namespace KnowledgeManagerLib
{
    /// <summary>
    /// 栏目关联表API
    /// </summary>
    public class BuildPermissionClassRight : COSystemLib.BusinessBase
    {
        /// <summary>
        /// Passes "System_Directory" to BusinessBase; the methods below name their own procedures
        /// and tables.
        /// </summary>
        public BuildPermissionClassRight(): base("System_Directory")
		{
		}
        /// <summary>
        /// 查询分类权限
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public DataTable QueryCatalogRight(string ID)
        {
            DataTable dt = new DataTable();
            COSystemLib.Base.ParameterList parameters = new COSystemLib.Base.ParameterList();

            // The string ID is bound as BigInt, so it must be a single integer.
            parameters.addParameter("@ID", SqlDbType.BigInt, 0, ID);
            DataSource.RunProc("Wygl_Build_Build_GetByQueryCatalogPermissionRight", parameters, dt);


            return dt;
        }
        /// <summary>
        /// 查询全部文档
        /// </summary>
        /// <param name="documentType"></param>
        /// <returns></returns>
        public DataTable queryAll(int documentType)
        {
            DataTable dt = new DataTable();
            COSystemLib.Base.ParameterList parameters = new COSystemLib.Base.ParameterList();

            parameters.addParameter("@DocumentType", SqlDbType.Int, 0, documentType);
            // Uses the same document procedure as BuildDocumentClassRight.queryAll, so both
            // classes return the same document list.
            DataSource.RunProc("Wygl_Build_Build_GetByQueryDocument", parameters, dt);
            return dt;
        }
        /// <summary>
        /// 按条件查询可选文档
        /// </summary>
        /// <param name="strWhere"></param>
        /// <param name="documentType"></param>
        /// <returns></returns>
        public DataTable QueryDocument(string strWhere, int documentType)
        {
            DataTable dt = new DataTable();
            COSystemLib.Base.ParameterList parameters = new COSystemLib.Base.ParameterList();
            
            parameters.addParameter("@strWhere", SqlDbType.VarChar, 2000, strWhere);
            parameters.addParameter("@DocumentType", SqlDbType.Int, 0, documentType);
            // The current user's ID is taken from SystemUsers, not from a parameter.
            parameters.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataSource.RunProc("Wygl_Build_Build_GetByQueryChoiceDocument", parameters, dt);
            return dt;


        }
        /// <summary>
        /// 新增分类权限
        /// </summary>
        /// <param name="classID"></param>
        /// <param name="permissionIDs"></param>
        /// <param name="permissionType"></param>
        /// <param name="permissionLayer"></param>
        /// <returns></returns>
        public int add(long classID, string permissionIDs, int permissionType,int permissionLayer)
        {
            DataTable dt = new DataTable();
            COSystemLib.Base.ParameterList parameters = new COSystemLib.Base.ParameterList();

            parameters.addParameter("@ClassID", SqlDbType.BigInt, 0, classID);
            // permissionIDs is one delimited string of declared size 2000; the procedure splits it
            // and applies permissionType and permissionLayer to every ID in it.
            parameters.addParameter("@PermissionIDs", SqlDbType.VarChar, 2000, permissionIDs);
            parameters.addParameter("@PermissionType", SqlDbType.Int, 0, permissionType);
            parameters.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            parameters.addParameter("@PermissionLayer", SqlDbType.Int, 0, permissionLayer);
            // Only the ReturnCode's Code is returned; the rows placed in dt are not read.
            COSystemLib.Base.ReturnCode result = DataSource.RunProc("Wygl_Build_Build_PermissionClassRightAdd", parameters, dt);

            return result.Code;
        
        }

        /// <summary>
        /// 删除分类权限
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public int delete(string ID)
        {

            // The IDs pass through SqlIdList.Clean before concatenation, for example "4,'9'"
            // becomes "4,9". Only the listed rows are deleted, with no cascade to child
            // categories, unlike EquipPermissionClassRight.delete.
            string cmdText = " DELETE From Wygl_Build_BuildClassPermission WHERE ID IN (" + SqlIdList.Clean(ID) + ") \n SELECT returncode = 100 ";
            DataTable dt = new DataTable();
            ReturnCode ret = DataSource.Query(cmdText, null, dt);
            // On success the code becomes 100 from the trailing SELECT; on failure PopMsg receives
            // the ReturnCode and its non-positive code is returned.
            if (ret.Code > 0)
            {
                ret.Code = Convert.ToInt32(dt.Rows[0]["returncode"].ToString());
            }
            else
            {
                PublicFuction.PopMsg(ret);
            }
            return ret.Code;
           
        }
    }
}

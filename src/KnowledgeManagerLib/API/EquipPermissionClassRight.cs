/*
 * Manages Equip category permissions. Reads and add call stored procedures; add carries the type,
 * the layer, the current SystemUsers.UserID and a delimited list of permission IDs. delete differs
 * from the other classes: it removes the chosen permission rows, plus every matching permission
 * held by the given category and all of its descendant categories, in one SQL batch.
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
    public class EquipPermissionClassRight : COSystemLib.BusinessBase
    {
        /// <summary>
        /// Passes "System_Directory" to BusinessBase; the methods use their own procedure and table
        /// names.
        /// </summary>
        public EquipPermissionClassRight()
            : base("System_Directory")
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

            // The string ID is bound as BigInt, so it must be one integer.
            parameters.addParameter("@ID", SqlDbType.BigInt, 0, ID);
            DataSource.RunProc("Wygl_Equip_Equip_GetByQueryCatalogPermissionRight", parameters, dt);

        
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
            DataSource.RunProc("Wygl_Equip_Equip_GetByQueryDocument", parameters, dt);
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
            // The current user's ID is taken from SystemUsers, not supplied by the caller.
            parameters.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataSource.RunProc("Wygl_Equip_Equip_GetByQueryChoiceDocument", parameters, dt);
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
            // permissionIDs is a single delimited string of declared size 2000; type and layer
            // apply to every ID in it.
            parameters.addParameter("@PermissionIDs", SqlDbType.VarChar, 2000, permissionIDs);
            parameters.addParameter("@PermissionType", SqlDbType.Int, 0, permissionType);
            parameters.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            parameters.addParameter("@PermissionLayer", SqlDbType.Int, 0, permissionLayer);
            // Returns the procedure's ReturnCode.Code; the rows in dt are ignored.
            COSystemLib.Base.ReturnCode result = DataSource.RunProc("Wygl_Equip_Equip_PermissionClassRightAdd", parameters, dt);

            return result.Code;
        
        }

        /// <summary>
        /// 删除分类权限
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="ClassID"></param>
        /// <returns></returns>
        public int delete(string ID,string ClassID)
        {

            // {1} is the cleaned ClassID and {0} the cleaned permission row IDs. The recursive CTE
            // collects that class and all its descendants through ParentID, and #TEMP copies the
            // chosen permission rows. The DELETE then removes every subtree row that matches a
            // chosen row on permissionID, permissionType and permissionLayer. Example: row 5 is
            // (perm 9, type 1, layer 2) on class 10; class 11 is a child of 10 with its own
            // (9,1,2) row; both rows are deleted.
            string cmdText = string.Format(@" ;WITH cte (ID,ParentID)  AS (SELECT ID, ParentID                        
        FROM Wygl_Equip_EquipClass  WHERE id = {1}
        UNION ALL
        SELECT B.ID,B.ParentID  FROM Wygl_Equip_EquipClass B
		INNER JOIN cte  ON B.ParentID = cte.ID)
  SELECT * INTO #EquipClass  FROM cte;
  SELECT * INTO #TEMP FROM Wygl_Equip_EquipClassPermission WHERE ID IN({0})

  delete from Wygl_Equip_EquipClassPermission WHERE ID IN (
  SELECT a.id from Wygl_Equip_EquipClassPermission A  JOIN #EquipClass B ON A.CLASSID = B.ID
    JOIN #TEMP C
  ON A.permissionID = c.permissionID and  A.permissionType = c.permissionType and A.permissionLayer = c.permissionLayer
  )
    SELECT returncode = 100 ", SqlIdList.Clean(ID), SqlIdList.Clean(ClassID));
            DataTable dt = new DataTable();
            ReturnCode ret = DataSource.Query(cmdText, null, dt);
            // On success the code becomes the 100 from the final SELECT; on failure PopMsg
            // receives the ReturnCode and its code is returned.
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

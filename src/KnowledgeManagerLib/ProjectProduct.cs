/*
 * Reads and writes project product rows in Knowledge_ProjectProduct and its related tables by
 * building SQL text and handing it to DataSource. Insert and Update turn a Hashtable of column
 * names and values into a single statement. The paging reads pick a window of rows for a
 * zero-based page number, using either ROW_NUMBER or a temporary identity table. Delete clears
 * child sales and progress rows before the parent products in the same batch. Some methods pass
 * values through a ParameterList, while others paste the caller's condition, ordering or id list
 * straight into the SQL, so those strings must already be valid SQL fragments.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;

using COSystemLib;
using COSystemLib.Base;

namespace KnowledgeManagerLib
{
    /// <summary>
    /// 项目产品
    /// </summary>
    public class ProjectProduct
    {

        /// <summary>
        /// 增加
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public ReturnCode Insert(Hashtable ht, out Int64 id)
        {
            // Each Hashtable entry becomes one column and one value; keys and values come from the
            // same enumeration, so the two lists stay aligned, and the Hashtable's enumeration
            // order decides the column order.
            IDictionaryEnumerator Enumer = ht.GetEnumerator();
            StringBuilder strb = new StringBuilder(), strbColumns = new StringBuilder(), strbValues = new StringBuilder();

            while (Enumer.MoveNext())
            {
                // The column name goes through CStrToSqlStr, loses all spaces and is wrapped in
                // brackets; every entry ends with a comma that is trimmed off after the loop.
                strbColumns.Append("[" + PublicFuction.CStrToSqlStr(Enumer.Key.ToString()).Replace(" ", "") + "],");
                // Values must not be null, since ToString is called on each one; an empty string
                // is written as SQL Null rather than as an empty quoted literal.
                if (!Enumer.Value.ToString().Equals(""))
                    strbValues.Append("'" + PublicFuction.CStrToSqlStr(Enumer.Value.ToString()) + "',");
                else
                    strbValues.Append("Null,");
            }

            // With an empty Hashtable nothing is appended here, so the text sent to DataSource is
            // empty.
            if (strbColumns.Length > 0)
            {
                strb.AppendLine("Insert into Knowledge_ProjectProduct ");
                strb.AppendLine("(");
                // Substring drops the trailing comma left by the loop, e.g. "[Name],[CityID],"
                // becomes "[Name],[CityID]".
                strb.AppendLine(strbColumns.ToString().Substring(0, strbColumns.ToString().Length - 1));
                strb.AppendLine(")");
                strb.AppendLine("values");
                strb.AppendLine("(");
                strb.AppendLine(strbValues.ToString().Substring(0, strbValues.ToString().Length - 1));
                strb.AppendLine(")");
                // SCOPE_IDENTITY() in the same batch returns the identity value generated by this
                // insert, and it arrives as the first cell of the result.
                strb.AppendLine("select SCOPE_IDENTITY()");
            }

            DataTable dt = new DataTable();
            ReturnCode rc = DataSource.Query(strb.ToString(), null, dt);
            // Takes the new id from row 0, column 0, through CNullToInt64; this relies on the
            // query returning at least one row.
            id = PublicFuction.CNullToInt64(dt.Rows[0][0]);
            return rc;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public ReturnCode Update(Hashtable ht, Int64 id)
        {
            // Produces "Update ... Set [col]='value',... where ID=n", quoting each value and
            // doubling any single quote inside it.
            StringBuilder strb = new StringBuilder();
            IDictionaryEnumerator Enumer = ht.GetEnumerator();

            strb.AppendLine("Update Knowledge_ProjectProduct Set");
            // count works only as a first-item flag: the first entry gets no leading comma and
            // every later one does, and the value stops rising at 2.
            int count = 1;
            while (Enumer.MoveNext())
            {
                if (count > 1)
                    strb.Append(",");
                else
                    count++;
                // The key is bracketed as given, without the CStrToSqlStr call or space removal
                // that Insert applies.
                strb.Append("[" + Enumer.Key.ToString() + "]=");
                // Values that are empty or whitespace-only after Trim become Null; other values
                // keep their original spacing.
                if (!Enumer.Value.ToString().Trim().Equals(""))
                    strb.Append("'" + Enumer.Value.ToString().Replace("'", "''") + "'");
                else
                    strb.Append("Null");
            }

            // strb already holds the Update header, so this test is always true and the where
            // clause always limits the statement to the row with this id.
            if (strb.Length > 0)
            {
                strb.AppendLine(" where ID=" + id);
            }

            return DataSource.Execute(strb.ToString());
        }

        /// <summary>
        /// 删除根据ids
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public ReturnCode Delete(string ids)
        {
            // ids is a comma-separated id list placed inside IN (...). Sales and progress rows
            // that reference those products are deleted first and the products last, all in one
            // batch, so no child row is left pointing at a removed product.
            return DataSource.Execute("Delete from Knowledge_ProjectProductSales where ProjectProductID IN (" + ids + ")"
                                  + "    Delete from Knowledge_ProjectProductProgress where ProjectProductID in(" + ids + ")"
                                  + "  Delete from Knowledge_ProjectProduct where id in(" + ids + ") ");
        }


        /// <summary>
        /// 删除根据id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ReturnCode Delete(long id)
        {
            // Runs the same three deletes as the list version for a single id; the first two
            // statements use IN with just one value.
            return DataSource.Execute("Delete from Knowledge_ProjectProductSales where ProjectProductID IN (" + id + ")"
                                  + "   Delete from Knowledge_ProjectProductProgress where ProjectProductID IN (" + id + ")"
                                  + "  Delete from Knowledge_ProjectProduct where id =" + id);
        }


        /// <summary>
        /// 获取一个表
        /// </summary>
        /// <param name="pageSize">每页行数</param>
        /// <param name="currentPage">第几页</param>
        /// <param name="condition">条件</param>
        /// <param name="orderby">排序</param>
        /// <returns></returns>
        public DataTable GetByQuery(int pageSize, int currentPage, string condition, string orderby)
        {
            // A null or empty orderby falls back to highest ID first. The value goes into the OVER
            // clause, so it may only name columns reachable through alias a.
            orderby = string.IsNullOrEmpty(orderby) ? "A.ID desc" : orderby;

            StringBuilder strb = new StringBuilder();

            strb.AppendLine("select * from ");
            strb.AppendLine("(");
            strb.AppendLine("	    select row_number()over (order by " + orderby + ") rowIndex,");
            strb.AppendLine("         a.*");
            strb.AppendLine("     from Knowledge_ProjectProduct a");
            // condition is appended after "where 1=1", so it is expected to be empty or to begin
            // with "and".
            strb.AppendLine("     where 1=1 " + condition);
            strb.AppendLine(") mail");
            // currentPage is zero-based: with pageSize 20, page 0 covers rows 1 to 20 and page 2
            // covers rows 41 to 60.
            strb.AppendLine("where mail.rowIndex between " + (pageSize * currentPage + 1) + " and  " + (pageSize * (currentPage + 1)));
            strb.AppendLine("");

            DataSet ds = new DataSet();
            DataSource.Query(strb.ToString(), ds);
            // Only the page is returned; the total comes from GetByQueryCount with the same
            // condition.
            return ds.Tables[0];
        }
        /// <summary>
        /// 获取自定义查询一张表
        /// </summary>
        /// <param name="pageSize">每页行数</param>
        /// <param name="currentPage">第几页</param>
        /// <param name="condition">条件</param>
        /// <param name="orderby">排序</param>
        /// <param name="totalCount">总条数</param>
        /// <returns></returns>
        public DataTable GetByQuery(int pageSize, int currentPage, string condition, string orderby, out int totalCount)
        {
            orderby = string.IsNullOrEmpty(orderby) ? "A.ID desc" : orderby;

            StringBuilder strb = new StringBuilder();

            strb.AppendLine("declare @rowCount int ");
            // The temp table numbers the matching product IDs through its identity column, and
            // that number becomes the page index.
            strb.AppendLine("create table #temp (rowIndex bigint identity(1,1),id bigint )");
            strb.AppendLine("	    insert into #temp( id )");
            // The left join to Knowledge_ProjectProductSales lets condition filter on sales
            // columns through alias b; distinct keeps a product once even when it has several
            // sales rows.
            strb.AppendLine("	    select distinct a.ID from  Knowledge_ProjectProduct a");
            strb.AppendLine("         left join Knowledge_ProjectProductSales b on a.ID=b.ProjectProductID");
            strb.AppendLine("     where 1=1 " + condition);
            // @@ROWCOUNT read right after the insert gives the number of distinct matching
            // products, which is the total before paging. It has to be read here, before a later
            // statement resets it.
            strb.AppendLine("set @rowCount=@@ROWCOUNT");
            // Joins the paged IDs back to full product rows and adds the creator and updater
            // names, the OP user, the project manager and company, the linked house's ResID and
            // the department of that house.
            strb.AppendLine("select a.*,b.UserName,isnull(c.OpUserID,0) OpUserID,d.UserName as ProjectManagerName,e.DepartmentName as CompanyName,f.UserName as UpdateUserName,hi.ResID,e2.DepartmentName");
            strb.AppendLine("    from Knowledge_ProjectProduct a join #temp mail on a.ID=mail.id");
            strb.AppendLine("     left join System_Users b on a.InsertUserID=b.UserID");
            strb.AppendLine("     left join System_Users f on a.UpdateUserID=f.UserID");
            strb.AppendLine("     left join (");
            // Grouping CRM_Area2Company by StandardNameID with MAX gives each house at most one
            // row, so this outer join cannot duplicate products.
            strb.AppendLine("         select MAX(InfoManagerID) as OpUserID,MAX(ProjectManagerID) ProjectManagerID,MAX(CompanyID) as CompanyID,StandardNameID as ProjectHouseId");
            strb.AppendLine("         from CRM_Area2Company ");
            strb.AppendLine("         group by StandardNameID");
            strb.AppendLine("      ) c on  a.ProjectHouseID=c.ProjectHouseId  ");
            strb.AppendLine("      left join System_Users d on c.ProjectManagerID=d.UserID");
            strb.AppendLine("      left join System_Department e on c.CompanyID = e.DepartmentID ");
            strb.AppendLine("      left join CRM_HouseInfo hi on hi.ID = a.ProjectHouseID ");
            strb.AppendLine("      left join System_Department e2 on hi.DepartMentID = e2.ID ");
            // The page window uses the temp table's rowIndex, which is fixed by the insert above;
            // orderby sorts only the rows inside the chosen page and does not decide which IDs
            // fall into it.
            strb.AppendLine("where mail.rowIndex between " + (pageSize * currentPage + 1) + " and  " + (pageSize * (currentPage + 1)));
            strb.AppendLine("order by " + orderby);
            // The count comes back as a second result set, read below as Tables[1], and the temp
            // table is dropped at the end of the batch.
            strb.AppendLine("select @rowCount");
            strb.AppendLine("drop table #temp");

            DataSet ds = new DataSet();
            DataSource.Query(strb.ToString(), ds);
            // Tables[1] holds the single @rowCount value selected above.
            totalCount = PublicFuction.CNullToInt(ds.Tables[1].Rows[0][0]);

            return ds.Tables[0];
        }

        /// <summary>
        /// 获取符合条件的总条数
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public int GetByQueryCount(string condition)
        {
            StringBuilder strb = new StringBuilder();

            // Uses the same "where 1=1" plus condition as the single-table GetByQuery, so both can
            // share one condition string; a condition that uses alias b from the joined overload
            // does not fit here.
            strb.AppendLine("select COUNT(*) from Knowledge_ProjectProduct a where 1=1 " + condition);

            DataSet ds = new DataSet();
            DataSource.Query(strb.ToString(), ds);
            return PublicFuction.CNullToInt(ds.Tables[0].Rows[0][0]);
        }

        /// <summary>
        /// 获取一个表
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DataTable Get(Int64 id)
        {
            DataTable dt = new DataTable();
            // Returns an empty table when no row has this id.
            DataSource.Query("select * from Knowledge_ProjectProduct a where Id=" + id, dt);
            return dt;
        }

        //返回项目楼盘表ID
        public string GetProjectHouseIDStr(string idStr)
        {
            // Builds a comma-separated list of ProjectHouseID values for the products listed in
            // idStr, e.g. ids "3,5" might give "101,102". Duplicates are kept, and the order is
            // whatever the query returns.
            string strReturn = "";
            DataTable dt = new DataTable();
            DataSource.Query("select ProjectHouseID from Knowledge_ProjectProduct a where a.ID in (" + idStr + ")", dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    strReturn += dt.Rows[i]["ProjectHouseID"].ToString() + ",";
                }
            }
            // Drops the trailing comma; when no rows match, the result is an empty string.
            if (strReturn.Length > 0)
                strReturn = strReturn.Substring(0, strReturn.Length - 1);

            return strReturn;
        }

        //返回项目图片列表
        public DataTable GetProjectImageList(long id)
        {
            // Returns image rows for one product, each tagged with a numeric imgType (1–5, 7 or
            // 11) plus the System_File ID, file name and URL.
            DataTable dtReturn = new DataTable();

            #region sql
            string sql = "";
            sql = sql + "--1.户型图\r\n";
            sql = sql + "select a.ProjectHouseID as projectId,b.ID as imgId,1 as imgType,b.[FileName] as imgDesc,b.URL as imgUrl \r\n";
            sql = sql + "from Knowledge_ProjectProduct a \r\n";
            sql = sql + "inner join System_File b on b.FileID = a.LayoutChartImageFileID \r\n";
            // Each branch joins System_File on FileID rather than ID, so one image column can
            // yield several rows when several files share that FileID. A file-id column of 0 or
            // less yields no row.
            sql = sql + "where a.LayoutChartImageFileID > 0 and a.ID = " + id.ToString() + " \r\n";
            sql = sql + "union all --2.效果图 \r\n";
            sql = sql + "select a.ProjectHouseID as projectId,b.ID as imgId,2 as imgType,b.[FileName] as imgDesc,b.URL as imgUrl \r\n";
            sql = sql + "from Knowledge_ProjectProduct a \r\n";
            sql = sql + "inner join System_File b on b.FileID = a.RenderingsImageFileID \r\n";
            sql = sql + "where a.RenderingsImageFileID > 0 and a.ID = " + id.ToString() + " \r\n";
            sql = sql + "union all --3.交通图 \r\n";
            sql = sql + "select a.ProjectHouseID as projectId,b.ID as imgId,3 as imgType,b.[FileName] as imgDesc,b.URL as imgUrl \r\n";
            sql = sql + "from Knowledge_ProjectProduct a \r\n";
            sql = sql + "inner join System_File b on b.FileID = a.TrafficImageFileID \r\n";
            sql = sql + "where a.TrafficImageFileID > 0 and a.ID = " + id.ToString() + " \r\n";
            sql = sql + "union all --4.实景图 \r\n";
            sql = sql + "select a.ProjectHouseID as projectId,b.ID as imgId,4 as imgType,b.[FileName] as imgDesc,b.URL as imgUrl \r\n";
            sql = sql + "from Knowledge_ProjectProduct a \r\n";
            // isnull turns a null file-id column into 0 so the > 0 test drops it. The first three
            // branches lack isnull, but a null column drops out there too, because a comparison
            // with null is never true.
            sql = sql + "inner join System_File b on b.FileID = isnull(a.RealImageFileID,0) \r\n";
            sql = sql + "where isnull(a.RealImageFileID,0) > 0 and a.ID = " + id.ToString() + " \r\n";
            sql = sql + "union all --5.样板图 \r\n";
            sql = sql + "select a.ProjectHouseID as projectId,b.ID as imgId,5 as imgType,b.[FileName] as imgDesc,b.URL as imgUrl \r\n";
            sql = sql + "from Knowledge_ProjectProduct a \r\n";
            sql = sql + "inner join System_File b on b.FileID = isnull(a.ModelImageFileID,0) \r\n";
            sql = sql + "where isnull(a.ModelImageFileID,0) > 0 and a.ID = " + id.ToString() + " \r\n";
            sql = sql + "union all --7.配套图 \r\n";
            sql = sql + "select a.ProjectHouseID as projectId,b.ID as imgId,7 as imgType,b.[FileName] as imgDesc,b.URL as imgUrl \r\n";
            sql = sql + "from Knowledge_ProjectProduct a \r\n";
            sql = sql + "inner join System_File b on b.FileID = isnull(a.SupportingImageFileID,0) \r\n";
            sql = sql + "where isnull(a.SupportingImageFileID,0) > 0 and a.ID = " + id.ToString() + " \r\n";
            sql = sql + "union all --11.总平图 \r\n";
            // The type 11 branch sits in a derived table because TOP 1 with ORDER BY is not
            // allowed directly in a UNION ALL branch; it keeps only the matching file with the
            // highest ID.
            sql = sql + "select a.projectId,a.imgId,a.imgType,a.imgDesc,a.imgUrl \r\n";
            sql = sql + "from ( \r\n";
            sql = sql + "select top 1  a.ProjectHouseID as projectId,b.ID as imgId,11 as imgType,b.[FileName] as imgDesc,b.URL as imgUrl \r\n";
            sql = sql + "from Knowledge_ProjectProduct a \r\n";
            sql = sql + "inner join System_File b on b.FileID = isnull(a.ProjectImageFileID,0) \r\n";
            sql = sql + "where isnull(a.ProjectImageFileID,0) > 0 and a.ID = " + id.ToString() + " \r\n";
            sql = sql + "order by b.ID desc \r\n";
            sql = sql + ") a \r\n";
            #endregion
            DataSource.Query(sql, dtReturn);

            return dtReturn;
        }

        // 根据楼盘id获取城市信息
        public DataTable GetCity(long houseID)
        {
            DataTable dt = new DataTable();
            // Several products can share a ProjectHouseID, so this may return more than one row;
            // it returns an empty table when none match.
            DataSource.Query("select a.ID,a.ProjectHouseID,a.ProjectName,a.CityID,a.CityName from Knowledge_ProjectProduct a where a.ProjectHouseID=" + houseID, dt);
            return dt;
        }

        /// <summary>
        /// 保存项目销售情况
        /// </summary>
        /// <param name="projectProductID"></param>
        /// <param name="projectProductSalesSaveStr"></param>
        /// <returns></returns>
        public ReturnCode SaveSales(long projectProductID, string projectProductSalesSaveStr)
        {
            // Hands the whole encoded sales string to the stored procedure as nvarchar(max) (size
            // -1); how that string is split and stored happens inside
            // Knowledge_ProjectProductSalesUpdate.
            ParameterList pl = new ParameterList();
            pl.addParameter("@ProjectProductID", SqlDbType.BigInt, 8, projectProductID);
            pl.addParameter("@ProjectProductSalesSaveStr", SqlDbType.NVarChar, -1, projectProductSalesSaveStr);
            return DataSource.RunProc("Knowledge_ProjectProductSalesUpdate", pl);
        }

        /// <summary>
        /// 保存项目动销情况
        /// </summary>
        /// <param name="projectProductID"></param>
        /// <param name="projectProgressSaveStr"></param>
        /// <returns></returns>
        public ReturnCode SaveProgress(long projectProductID, string projectProgressSaveStr)
        {
            // Same pattern as SaveSales, passing the progress string to
            // Knowledge_ProjectProgressUpdate.
            ParameterList pl = new ParameterList();
            pl.addParameter("@ProjectProductID", SqlDbType.BigInt, 8, projectProductID);
            pl.addParameter("@ProjectProgressSaveStr", SqlDbType.NVarChar, -1, projectProgressSaveStr);
            return DataSource.RunProc("Knowledge_ProjectProgressUpdate", pl);
        }


        /// <summary>
        /// 获取项目动销情况
        /// </summary>
        /// <param name="pageSize">每页行数</param>
        /// <param name="currentPage">第几页</param>
        /// <param name="condition">条件</param>
        /// <param name="orderby">排序</param>
        /// <returns></returns>
        public DataTable GetProgressByQuery(int pageSize, int currentPage, string condition, string orderby)
        {
            // Uses the same zero-based paging as GetByQuery, here over
            // Knowledge_ProjectProductProgress, so condition and orderby must use alias a of that
            // table.
            orderby = string.IsNullOrEmpty(orderby) ? "A.ID desc" : orderby;

            StringBuilder strb = new StringBuilder();

            strb.AppendLine("select * from ");
            strb.AppendLine("(");
            strb.AppendLine("	    select row_number()over (order by " + orderby + ") rowIndex,");
            strb.AppendLine("         a.*");
            strb.AppendLine("     from Knowledge_ProjectProductProgress a");
            strb.AppendLine("     where 1=1 " + condition);
            strb.AppendLine(") mail");
            strb.AppendLine("where mail.rowIndex between " + (pageSize * currentPage + 1) + " and  " + (pageSize * (currentPage + 1)));
            strb.AppendLine("");

            DataSet ds = new DataSet();
            DataSource.Query(strb.ToString(), ds);
            return ds.Tables[0];
        }

        /// <summary>
        /// 获取楼盘负责的OP用户ID
        /// </summary>
        /// <param name="projectHouseId"></param>
        /// <returns></returns>
        public DataTable GetOpUserId(long projectHouseId)
        {
            StringBuilder strb = new StringBuilder();
            ParameterList pl = new ParameterList();
            // Returns every InfoManagerID mapped to the house, skipping null and zero; a house
            // listed in several CRM_Area2Company rows gives several rows.
            pl.addParameter("@ProjectHouseId", SqlDbType.Int, 8, projectHouseId);

            strb.AppendLine("select InfoManagerID UserId from CRM_Area2Company where isnull(InfoManagerID,0)>0 and StandardNameID=@ProjectHouseId");

            DataTable dtUsers = new DataTable();
            DataSource.Query(strb.ToString(), pl, dtUsers);

            return dtUsers;
        }


        /// <summary>
        /// 获取OP负责区域的房源ID
        /// </summary>
        /// <param name="userId">userid</param>
        /// <returns></returns>
        public DataTable GetOpProjectHouseId(long userId)
        {
            StringBuilder strb = new StringBuilder();
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserId", SqlDbType.Int, 8, userId);
            // The reverse of GetOpUserId: returns every nonzero StandardNameID whose InfoManagerID
            // is this user.
            strb.AppendLine("select StandardNameID ProjectHouseId from CRM_Area2Company where isnull(StandardNameID,0)>0 and InfoManagerID=@UserId");

            DataTable dtUsers = new DataTable();
            DataSource.Query(strb.ToString(), pl, dtUsers);

            return dtUsers;
        }

        /// <summary>
        /// 打点
        /// </summary>
        /// <param name="latlng"></param>
        /// <param name="ProjectHouseID"></param>
        /// <returns></returns>
        public ReturnCode KngProjectProductSetLatLng(string latlng, string ProjectHouseID)
        {
            // Sets the coordinate string on every product row with this ProjectHouseID, not just
            // one; null arguments are sent as empty strings.
            string strUpdate = "update Knowledge_ProjectProduct set Baidu_LatLng=@LatLng where ProjectHouseID=@ProjectHouseID";
            ParameterList pl = new ParameterList();
            pl.addParameter("@LatLng", SqlDbType.NVarChar, -1, latlng ?? string.Empty);
            pl.addParameter("@ProjectHouseID", SqlDbType.NVarChar, -1, ProjectHouseID ?? string.Empty);
            return DataSource.Execute(strUpdate, pl);
        }

        /// <summary>
        /// Returns at most one product for the house through top 1; with no ORDER BY, which of
        /// several matches comes back is not fixed.
        /// </summary>
        public DataTable GetKngProjectProductInfo(string ProjectHouseID)
        {
            DataTable dt = new DataTable();
            string selectSql = "select top 1 * from Knowledge_ProjectProduct where ProjectHouseID=@ProjectHouseID";
            ParameterList pl = new ParameterList();
            pl.addParameter("@ProjectHouseID", SqlDbType.NVarChar, -1, ProjectHouseID ?? string.Empty);
            DataSource.Query(selectSql, pl, dt);
            return dt;
        }

        /// <summary>
        /// 获取系统图片库
        /// </summary>
        /// <param name="pageSize">每页行数</param>
        /// <param name="currentPage">第几页</param>
        /// <param name="fileID"></param>
        /// <param name="totalCount">总条数</param>
        /// <returns></returns>
        public DataTable GetSystemFileInfo(int pageSize, int currentPage, string fileID, out int totalCount)
        {
            StringBuilder strb = new StringBuilder();
            strb.AppendLine(" select * from ");
            strb.AppendLine("(");
            // fileID is pasted in as text, and rows are numbered by OrderNo and paged with the
            // same zero-based window as the other paging methods.
            strb.AppendLine(" select row_number()over (order by OrderNo) rowIndex,ID,FileID,FileName,URL,OrderNo from System_File where FileID=" + fileID);
            strb.AppendLine(") a");
            strb.AppendLine("where a.rowIndex between " + (pageSize * currentPage + 1) + " and  " + (pageSize * (currentPage + 1)));
            strb.AppendLine("");
            // The second statement counts every file in the group; it comes back as Tables[1] and
            // gives the pager its total.
            strb.AppendLine(" select COUNT(*) from System_File where FileID=" + fileID);

            DataSet ds = new DataSet();
            DataSource.Query(strb.ToString(), ds);
            totalCount = PublicFuction.CNullToInt(ds.Tables[1].Rows[0][0]);

            return ds.Tables[0];
        }

        /// <summary>
        /// 更新系统图片
        /// </summary>
        /// <param name="saveStr"></param>
        /// <returns></returns>
        public ReturnCode UpdateSystemFileInfo(string saveStr)
        {
            // saveStr holds records separated by § with fields separated by ±, in the order
            // ID±FileName±OrderNo, e.g. "12±a.jpg±1§13±b.jpg±2". Each record needs at least three
            // fields or the indexing below throws, and an empty saveStr yields one empty record
            // that does the same.
            string[] strList = saveStr.Split('§');
            StringBuilder strb = new StringBuilder();
            ParameterList pl = new ParameterList();
            for (int i = 0; i < strList.Length; i++)
            {
                string[] strList2 = strList[i].Split('±');
                // Parameter names carry the record index, so all updates can share one
                // ParameterList and run as a single batch.
                pl.addParameter("@FileName" + i, SqlDbType.NVarChar, -1, strList2[1]);
                pl.addParameter("@OrderNo" + i, SqlDbType.NVarChar, -1, strList2[2]);
                pl.addParameter("@ID" + i, SqlDbType.NVarChar, -1, strList2[0]);
                strb.AppendLine("update System_File set FileName=@FileName" + i + ",OrderNo=@OrderNo" + i + " where ID=@ID" + i);
            }

            return DataSource.Execute(strb.ToString(), pl);
        }
    }
}

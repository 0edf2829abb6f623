/*
 * Reads and writes rows of Knowledge_ProjectProductSales with the same Hashtable-to-SQL insert and
 * update, id-based deletes and zero-based paged reads as the product class, though these deletes
 * touch only sales rows. One paged read returns the total in a second result set next to the page.
 * Another returns the two date columns as formatted text.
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
    /// 项目产品销售情况
    /// </summary>
    public class ProjectProductSales
    {

        /// <summary>
        /// 增加
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public ReturnCode Insert(Hashtable ht, out Int64 id)
        {
            // Builds the column and value lists just as the product Insert does: empty values
            // become Null and the trailing commas are trimmed below.
            IDictionaryEnumerator Enumer = ht.GetEnumerator();
            StringBuilder strb = new StringBuilder(), strbColumns = new StringBuilder(), strbValues = new StringBuilder();

            while (Enumer.MoveNext())
            {
                strbColumns.Append("[" + PublicFuction.CStrToSqlStr(Enumer.Key.ToString()).Replace(" ", "") + "],");
                if (!Enumer.Value.ToString().Equals(""))
                    strbValues.Append("'" + PublicFuction.CStrToSqlStr(Enumer.Value.ToString()) + "',");
                else
                    strbValues.Append("Null,");
            }

            if (strbColumns.Length > 0)
            {
                strb.AppendLine("Insert into Knowledge_ProjectProductSales ");
                strb.AppendLine("(");
                strb.AppendLine(strbColumns.ToString().Substring(0, strbColumns.ToString().Length - 1));
                strb.AppendLine(")");
                strb.AppendLine("values");
                strb.AppendLine("(");
                strb.AppendLine(strbValues.ToString().Substring(0, strbValues.ToString().Length - 1));
                strb.AppendLine(")");
                // SCOPE_IDENTITY() returns the id generated by this insert in the same batch.
                strb.AppendLine("select SCOPE_IDENTITY()");
            }

            DataTable dt = new DataTable();
            ReturnCode rc = DataSource.Query(strb.ToString(), null, dt);
            // Relies on the query returning a row whose first cell holds the new identity.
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
            StringBuilder strb = new StringBuilder();
            IDictionaryEnumerator Enumer = ht.GetEnumerator();

            strb.AppendLine("Update Knowledge_ProjectProductSales Set");
            // count only marks the first item, so every entry after the first gets a leading
            // comma.
            int count = 1;
            while (Enumer.MoveNext())
            {
                if (count > 1)
                    strb.Append(",");
                else
                    count++;
                strb.Append("[" + Enumer.Key.ToString() + "]=");
                // Whitespace-only values become Null, and other values have each single quote
                // doubled.
                if (!Enumer.Value.ToString().Trim().Equals(""))
                    strb.Append("'" + Enumer.Value.ToString().Replace("'", "''") + "'");
                else
                    strb.Append("Null");
            }

            if (strb.Length > 0)
            {
                // Always true, because the Update header is already in strb.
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
            // ids must be a comma-separated id list, placed inside IN (...).
            return DataSource.Execute("Delete from Knowledge_ProjectProductSales where id in(" + ids + ")");
        }


        /// <summary>
        /// 删除根据id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ReturnCode Delete(long id)
        {
            return DataSource.Execute("Delete from Knowledge_ProjectProductSales where id =" + id);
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

            strb.AppendLine("select * from ");
            strb.AppendLine("(");
            strb.AppendLine("	    select row_number()over (order by " + orderby + ") rowIndex,");
            strb.AppendLine("         a.*");
            strb.AppendLine("     from Knowledge_ProjectProductSales a");
            strb.AppendLine("     where 1=1 " + condition);
            strb.AppendLine(") mail");
            // currentPage is zero-based: pageSize 10 with page 1 selects rows 11 to 20.
            strb.AppendLine("where mail.rowIndex between " + (pageSize * currentPage + 1) + " and  " + (pageSize * (currentPage + 1)));
            strb.AppendLine("");
            // The count reuses the same condition, so the total matches the set being paged; it
            // arrives as the second result table.
            strb.AppendLine("select COUNT(*) from Knowledge_ProjectProductSales a where 1=1 " + condition);
            DataSet ds = new DataSet();
            DataSource.Query(strb.ToString(), ds);
            // Tables[1] is the count from the second statement.
            totalCount = PublicFuction.CNullToInt(ds.Tables[1].Rows[0][0]);
            return ds.Tables[0];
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
            orderby = string.IsNullOrEmpty(orderby) ? "A.ID desc" : orderby;

            StringBuilder strb = new StringBuilder();

            strb.AppendLine("select * from ");
            strb.AppendLine("(");
            strb.AppendLine("	    select row_number()over (order by " + orderby + ") rowIndex,");
            strb.AppendLine("         ID,ProjectProductID,BlockInProject,GroupInProject,BuildingInGroup,PropertyCategory,ProductProperty,MainRoomDesigning,MinPrice,AvgPrice,SaleStatus,PropertyPrice,DeliveryStandard,Progress, ");
            // Dates come back as yyyy-mm-dd text (style 120 cut to 10 characters). Any date in the
            // year 1900, such as the 1900-01-01 default, and any null date is returned as null.
            strb.AppendLine("         case when DATEDIFF(yyyy,OpenDate,'1900-1-1')=0 then null else convert(varchar(10),OpenDate,120) end OpenDate,");
            strb.AppendLine("         case when DATEDIFF(yyyy,DeliveryDate,'1900-1-1')=0 then null else convert(varchar(10),DeliveryDate,120) end DeliveryDate");
            strb.AppendLine("     from Knowledge_ProjectProductSales a");
            strb.AppendLine("     where 1=1 " + condition);
            strb.AppendLine(") mail");
            strb.AppendLine("where mail.rowIndex between " + (pageSize * currentPage + 1) + " and  " + (pageSize * (currentPage + 1)));
            strb.AppendLine("");

            DataSet ds = new DataSet();
            DataSource.Query(strb.ToString(), ds);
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

            // Counts with the same condition shape as GetByQuery, so a pager can pair the two.
            strb.AppendLine("select COUNT(*) from Knowledge_ProjectProductSales a where 1=1 " + condition);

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
            // Returns an empty table when no sales row has this id.
            DataSource.Query("select * from Knowledge_ProjectProductSales a where Id=" + id, dt);
            return dt;
        }
    }
}

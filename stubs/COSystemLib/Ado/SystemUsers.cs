// 厂商框架 COSystemLib 的替身（stand-in），按本库的调用写成。
using System.Data;
using System.Web;
using COSystemLib.Base;

namespace COSystemLib.Ado
{
    /// <summary>登录用户</summary>
    public static class SystemUsers
    {
        /// <summary>当前登录用户的 ID：HttpContext.Current.Session["UserID"]，未登录为 0</summary>
        public static long UserID => PublicFuction.CNullToInt64(HttpContext.Current?.Session?["UserID"]);
    }

    /// <summary>System_File 表</summary>
    public class SystemFile
    {
        /// <summary>下一个未用的 FileID</summary>
        public long getFileId()
        {
            DataTable table = new DataTable();
            DataSource.Query("SELECT MAX(FileID) FROM System_File", table);
            return (table.Rows.Count > 0 ? PublicFuction.CNullToInt64(table.Rows[0][0]) : 0) + 1;
        }
    }
}

/*
 * Supplies the host system's side of the tests: a signed-in user kept in a fake HttpContext
 * session, a shared database reset to a fixed organization and directory tree, and helpers to run
 * raw SQL and add documents. Reset clears every table in tables, seeds the organization and
 * directories, then signs in user 2. Every test that starts with Reset therefore sees the same IDs
 * and the same current user until it calls SignIn itself. The tests share these tables and the
 * static HttpContext.Current, so the assembly attribute below turns off parallel test runs.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.SessionState;
using COSystemLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KnowledgeManagerLib.Tests
{
    /// <summary>
    /// 宿主（办公系统）的一方：登录用户、其他模块写入的组织和目录
    /// </summary>
    internal static class Host
    {
        /// <summary>
        /// Reset deletes every row of each table listed here. A table the tested code writes to but
        /// that is missing from this list keeps its rows from one test to the next.
        /// </summary>
        static readonly string[] tables =
        {
            "Knowledge_Document", "Knowledge_UserRight", "Knowledge_BrowseStat", "Knowledge_DocumentUser", "System_Directory",
            "System_Users", "System_Department", "System_Roles", "System_RoleUser", "System_File", "Office_ReadLog", "Office_Comment",
            "CRM_HouseInfo", "CRM_Area2Company", "Knowledge_ProjectProduct", "Knowledge_ProjectProductSales",
            "Knowledge_ProjectProductProgress", "Wygl_Build_BuildClassDocument", "Wygl_Equip_EquipClassDocument",
            "Wygl_Build_BuildClassPermission", "Wygl_Equip_EquipClassPermission", "Wygl_Equip_EquipClass"
        };

        /// <summary>
        /// The text writer behind the fake HttpResponse. SignIn replaces it, so output written to
        /// the current response lands in the writer from the latest sign-in.
        /// </summary>
        public static StringWriter Response;

        /// <summary>
        /// 像办公系统登录后那样，在 Session 中放入 UserID 和 UserName
        /// </summary>
        public static void SignIn(long userId, string userName)
        {
            // A new context on each call keeps the previous user's session values from carrying
            // over.
            Response = new StringWriter();
            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(Response));
            // Attaches an in-process session. The final false makes it writable, which the two
            // assignments below need.
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            // UserID is stored as a string; SystemUsers.UserID converts it back with CNullToInt64,
            // so "2" reads as 2.
            context.Session["UserID"] = userId.ToString();
            context.Session["UserName"] = userName;
            // From here on, every library call sees this context until the next SignIn.
            HttpContext.Current = context;
        }

        /// <summary>
        /// 清空数据库，写入组织：部门 10 研发部（admin 1、lisi 2）、部门 20 市场部（wangwu 3、zhaoliu 4，zhaoliu 有角色 7），
        /// 目录 5 制度（根）及其子目录 6 人事；并以 lisi 登录
        /// </summary>
        public static void Reset()
        {
            // The deletes run first, so the inserts below never clash with rows an earlier test
            // left behind.
            foreach (string table in tables)
            {
                Sql("DELETE FROM " + table);
            }
            // All inserts run as one newline-separated batch. AncestorID holds the ancestor path
            // between pipes: '|' marks a root, and directory 6's '|5|' makes it a child of 5,
            // which the tests' directory filters rely on.
            Sql("INSERT INTO System_Department (ID, DepartmentID, DepartmentName, AncestorID) VALUES (10, 10, N'研发部', '|')\n" +
                "INSERT INTO System_Department (ID, DepartmentID, DepartmentName, AncestorID) VALUES (20, 20, N'市场部', '|')\n" +
                "INSERT INTO System_Users (UserID, UserName, DepartmentID) VALUES (1, 'admin', 10)\n" +
                "INSERT INTO System_Users (UserID, UserName, DepartmentID) VALUES (2, 'lisi', 10)\n" +
                "INSERT INTO System_Users (UserID, UserName, DepartmentID) VALUES (3, 'wangwu', 20)\n" +
                "INSERT INTO System_Users (UserID, UserName, DepartmentID) VALUES (4, 'zhaoliu', 20)\n" +
                "INSERT INTO System_Roles (RoleID, RoleName) VALUES (7, N'经理')\n" +
                "INSERT INTO System_RoleUser (RoleID, UserID) VALUES (7, 4)\n" +
                "INSERT INTO System_Directory (DirID, DirName, AncestorID, AncestorName, Type) VALUES (5, N'制度', '|', N'制度', 1)\n" +
                "INSERT INTO System_Directory (DirID, DirName, AncestorID, AncestorName, Type) VALUES (6, N'人事', '|5|', N'制度|人事', 1)");
            // Signing in last replaces whatever user an earlier test left signed in.
            SignIn(2, "lisi");
        }

        /// <summary>
        /// 宿主直接运行的 SQL（其他模块的写入或读回），返回第一个结果集
        /// </summary>
        public static DataTable Sql(string sql)
        {
            DataTable table = new DataTable();
            // DataSource reports a failing statement through a negative Code rather than an
            // exception, so this assertion turns it into a test failure that shows the SQL.
            Assert.True(DataSource.Query(sql, null, table).Code > 0, sql);
            return table;
        }

        /// <summary>
        /// 用 KnowledgeDocument.add 建一篇文档（在线编辑的重载），返回其 KnowledgeID
        /// </summary>
        public static long AddDocument(string title, long dirId, long userId, string typeId = "1")
        {
            long fileId;
            // The title is passed as both the document code and the title, and the content is the
            // title wrapped in a paragraph, which is why list results report the title as DocCode.
            // The out file ID is discarded.
            return new KnowledgeDocument().add(title, dirId.ToString(), title, null, userId.ToString(), "<p>" + title + "</p>", typeId, "0", out fileId);
        }

        /// <summary>
        /// 文档的 ID（主键），按 KnowledgeID 查
        /// </summary>
        public static long IdOf(long knowledgeId)
        {
            // knowledgeId is a long, so concatenating it yields a plain number in the SQL. Rows[0]
            // throws when no document has that KnowledgeID.
            return Convert.ToInt64(Sql("SELECT ID FROM Knowledge_Document WHERE KnowledgeID = " + knowledgeId).Rows[0][0]);
        }
    }
}

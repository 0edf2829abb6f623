/*
 * Runs one example end to end: it builds an in-process HttpContext whose session holds a user id
 * and name, and seeds department, user and directory rows through COSystemLib.DataSource. It then
 * calls KnowledgeDocument, KnowledgeUserRight and KnowledgeBrowseStat in turn and prints what the
 * document queries return. HttpContext.Current is set, and the seed rows are written, before any
 * library call that uses the same ids ("5", "2", "10").
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.SessionState;
using KnowledgeManagerLib;

namespace KnowledgeExample
{
    /// <summary>
    /// 示例：宿主登录用户并写入部门、用户和目录，然后通过本库建文档、授权、记录阅读并查询
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // 宿主的一方：办公系统登录后 Session 中有 UserID 和 UserName
            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            // A new HttpContext has no session, so context.Session would be null and the two
            // assignments below would throw. This attaches an in-process session container, with a
            // 20-minute timeout and cookies, first.
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("example", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            context.Session["UserID"] = "2";
            context.Session["UserName"] = "lisi";
            HttpContext.Current = context;

            // 组织和目录由系统的其他模块写入
            COSystemLib.DataSource.Execute(
                "INSERT INTO System_Department (DepartmentID, DepartmentName) VALUES (10, N'研发部')\n" +
                "INSERT INTO System_Users (UserID, UserName, DepartmentID) VALUES (1, N'zhangsan', 10)\n" +
                "INSERT INTO System_Users (UserID, UserName, DepartmentID) VALUES (2, N'lisi', 10)\n" +
                "INSERT INTO System_Directory (DirID, DirName, AncestorID, AncestorName, Type) VALUES (5, N'制度', '|', N'制度', 1)");

            // 通过本库：李四建一篇文档，张三建一篇并授权给部门，李四阅读它
            KnowledgeDocument document = new KnowledgeDocument();
            long fileId;
            document.add(document.getCode(), "5", "考勤制度", "考勤", "2", "<p>考勤</p>", "1", "0", out fileId);
            // The first call's return value is discarded and fileId is overwritten here. Only this
            // second document's id is kept in shared, and it is passed on as a string.
            long shared = document.add(document.getCode(), "5", "报销制度", "报销", "1", "<p>报销</p>", "1", "0", out fileId);
            new KnowledgeUserRight().add(shared.ToString(), "2", "10", "1");
            new KnowledgeBrowseStat().read(shared.ToString(), "2");

            foreach (DataRow row in document.queryDocument(null).Rows)
            {
                Console.WriteLine("{0}  {1}", row["KnowledgeCode"], row["Title"]);
            }
            Console.WriteLine("目录 5 中已阅读的文档数：" + document.countNew("5", "2"));
        }
    }
}

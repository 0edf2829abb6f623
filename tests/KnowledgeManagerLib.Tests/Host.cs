using System.IO;
using System.Web;
using System.Web.SessionState;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KnowledgeManagerLib.Tests
{
    /// <summary>
    /// 宿主（办公系统）的一方：登录用户、其他模块写入的数据
    /// </summary>
    internal static class Host
    {
        public static StringWriter Response;

        /// <summary>
        /// 像办公系统登录后那样，在 Session 中放入 UserID 和 UserName
        /// </summary>
        public static void SignIn(long userId, string userName)
        {
            Response = new StringWriter();
            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(Response));
            HttpSessionStateContainer session = new HttpSessionStateContainer("test", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
            SessionStateUtility.AddHttpSessionStateToContext(context, session);
            context.Session["UserID"] = userId.ToString();
            context.Session["UserName"] = userName;
            HttpContext.Current = context;
        }
    }
}

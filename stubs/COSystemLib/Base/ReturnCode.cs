// 厂商框架 COSystemLib 的替身（stand-in），按本库的调用写成。
namespace COSystemLib.Base
{
    /// <summary>数据库调用的结果：Code &gt; 0 成功，负数为失败，Message 为错误信息。</summary>
    public class ReturnCode
    {
        /// <summary>结果代码</summary>
        public int Code { get; set; }

        /// <summary>错误信息</summary>
        public string Message { get; set; }
    }
}

// 厂商框架 COSystemLib 的替身（stand-in），按本库的调用写成。
using System;
using System.Data;
using System.IO;
using System.Web;
using COSystemLib.Base;

namespace COSystemLib.Tools
{
    /// <summary>上传文件（类名照原框架拼写）</summary>
    public class FileUoload
    {
        /// <summary>文件所属模块</summary>
        public enum FILEMODULESOURCE { 知识库文档 }

        /// <summary>把当前请求上传的每个文件存到 Upload/模块/ 下，并以 fileId 记入 System_File；没有上传文件时什么也不做</summary>
        public void Upload(long fileId, FILEMODULESOURCE module)
        {
            HttpFileCollection files = HttpContext.Current?.Request.Files;
            for (int i = 0; files != null && i < files.Count; i++)
            {
                string name = Path.GetFileName(files[i].FileName);
                if (name.Length == 0)
                {
                    continue;
                }
                string saved = fileId + "_" + (i + 1) + Path.GetExtension(name);
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Upload", module.ToString());
                Directory.CreateDirectory(folder);
                files[i].SaveAs(Path.Combine(folder, saved));
                ParameterList list = new ParameterList();
                list.addParameter("@FileID", SqlDbType.BigInt, 0, fileId);
                list.addParameter("@FileName", SqlDbType.NVarChar, 0, name);
                list.addParameter("@URL", SqlDbType.NVarChar, 0, "/Upload/" + module + "/" + saved);
                list.addParameter("@OrderNo", SqlDbType.Int, 0, i + 1);
                DataSource.Execute("INSERT INTO System_File (FileID,FileName,URL,OrderNo) VALUES (@FileID,@FileName,@URL,@OrderNo)", list);
            }
        }
    }
}

/*
 * Reads and writes rows of Knowledge_UserRight, where each row grants a right on a knowledge
 * document or a directory to a principal. In the SQL labels, Type 0 is everyone, 1 a user, 2 a
 * department and 3 a role; Rights 1 is view, 2 edit and 3 download. Check methods compare the
 * current user with a creator ID or look for rows from stored procedures. Query methods attach
 * readable labels through CASE expressions, and writer methods insert, upsert or delete rows.
 * Comma-separated ID lists go through ToIdList before they are placed into SQL text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data;
using COSystemLib.Base;
using COSystemLib;
using System.Web;
using COSystemLib.Ado;

namespace KnowledgeManagerLib
{
    /// <summary>
    /// 知识文档的管理权限
    /// </summary>
    public class KnowledgeUserRight : BusinessBase
    {
        /// <summary>
        /// Hands the table name Knowledge_UserRight to BusinessBase.
        /// </summary>
        public KnowledgeUserRight()
            : base("Knowledge_UserRight")
        {
        }
        /// <summary>
        /// 获得当前文档是否可以删除
        /// </summary>
        /// <param name="ID">文档ID</param>
        /// <param name="CreateUserID">创建人</param>
        /// <param name="IsPowerDel">修改权限是否能删除</param>
        /// <returns></returns>
        public bool IsDelRight(long ID, long CreateUserID, bool IsPowerDel)
        {
            // The creator may always delete. For anyone else the answer is whatever the caller
            // passes in IsPowerDel.
            if (CreateUserID == PublicFuction.CNullToInt64(SystemUsers.UserID)) return true;
            return IsPowerDel;
        }
        /// <summary>
        /// 判断文档权限是否可以管理权限
        /// </summary>
        /// <param name="CreateUserID"></param>
        /// <returns></returns>
        public bool IsPowerRight(long CreateUserID)
        {
            // Only the creator manages rights. For example, CreateUserID 42 and a current user of
            // 42 after CNullToInt64 conversion give true.
            return CreateUserID == PublicFuction.CNullToInt64(SystemUsers.UserID);
        }
        /// <summary>
        /// 判断用户是否具备该文档的编辑权限
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public bool IsKnowledgeRight(long ID)
        {
            // The stored procedure decides which right rows apply to the session user, and this
            // method only inspects the Rights column.
            DataTable dt = DocumentRights(ID);
            // DataTable.Select filter syntax. A single row with Rights 2 is enough, and an empty
            // table gives false.
            DataRow[] rows = dt.Select("Rights=2");
            if (rows.Length > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 判断用户是否具备下载权限
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public bool IsDownloadRight(long ID)
        {
            DataTable dt = DocumentRights(ID);
            // Edit rows also count as download rights. A table holding only Rights=1 rows gives
            // false.
            DataRow[] rows = dt.Select("Rights=2 or Rights=3");
            if (rows.Length > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 用户是否具备目录编辑权限
        /// </summary>
        /// <param name="DirID"></param>
        /// <returns></returns>
        public bool IsDirEditRights(long DirID)
        {
            // This method takes the user from SystemUsers.UserID, while DocumentRights reads the
            // session. Any row the procedure returns counts as an edit right.
            ParameterList list = new ParameterList();
            list.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            list.addParameter("@DirID", SqlDbType.BigInt, 0, DirID);
            DataTable dt = new DataTable();
            DataSource.RunProc("Office_Knowledge_DirRights", list, dt);
            return dt.Rows.Count > 0;
        }
        /// <summary>
        /// 文档目录权限
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public DataTable DocumentRights(long ID)
        {
            ParameterList list = new ParameterList();
            // Session["UserID"] must be set, because a missing entry makes ToString throw a
            // NullReferenceException.
            list.addParameter("@UserID", SqlDbType.BigInt, 0, HttpContext.Current.Session["UserID"].ToString());
            list.addParameter("@ID", SqlDbType.BigInt, 0, ID);
            DataTable dt = new DataTable();
            DataSource.RunProc("Office_Knowledge_DocumentRights", list, dt);
            return dt;
        }
        /// <summary>
        /// 查询条件
        /// </summary>
        /// <param name="knowledgeId"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public int find(string knowledgeId, string type)
        {
            // The labels cover only rights 1 and 2 here, so a rights 3 row gets a NULL rightsName
            // from the CASE.
            string sql = "SELECT A.*,B.UserName, \n case when A.rights=1 then '查看' when A.rights=2 then '管理' end as rightsName from Knowledge_UserRight A \n left join system_users B on A.Id = B.UserId \n";
            // A null knowledgeId adds no WHERE clause, so every row is selected. A non-null
            // knowledgeId with a null type throws on type.Equals.
            if (knowledgeId != null)
            {
                if (type.Equals("1"))//查文档权限
                {
                    // ToIdList leaves only digits and commas in the SQL text, and it becomes -1
                    // when nothing parses.
                    sql += "  where A.knowledgeId = " + ToIdList(knowledgeId) + "\n";
                }
                else//查目录权限
                {
                    // Any type other than "1" filters by directory.
                    sql += "  where A.DirId = " + ToIdList(knowledgeId) + "\n";
                }
            }
            return submit(sql, OperatorType.Select);
        }
        /// <summary>
        /// 根据Dirs查找用户的权限
        /// </summary>
        /// <param name="DirID">目录编号</param>
        /// <returns></returns>
        public DataTable QueryCatalogRight(string DirID)
        {
            // The query keeps only directory-level rows, meaning those whose KnowledgeID is NULL
            // or 0. It echoes the requested directory as iDirID. Each join also tests Type, so
            // only the table that matches the principal kind fills UserName.
            string sql =
                "SELECT @DirID As iDirID,A.*, \n case \n when A.Type=1 then '人力资源' \n when a.type=2 then '部门'  \n when a.type=3 then '角色'  \n when A.type=0 then '所有人' end as TypeName, \n case \n when A.Type=1 then B.UserName \n when a.type=2 then C.DepartmentName  \n when a.type=3 then D.RoleName  \n when A.type=0 then '所有人' end as UserName, \n case when A.rights=1 then '查看' when A.rights=2 then '编辑' when A.rights=3 then '下载' end as rightsName \n from Knowledge_UserRight A \n left join system_users B on A.ID = B.UserId  And A.type=1 \n left join system_department C on A.ID = C.DepartmentId And A.type=2 \n left join system_roles D on  A.ID = D.RoleId  And A.type=3 \n Where IsNull(A.KnowledgeID,0) =0 ";
            // Rights on the directory and on every ancestor are included. The ancestor path plus
            // its own DirID and '|' is matched against '|id|'. For example, if AncestorID is
            // "|1|5|" and DirID is 9, the path becomes "|1|5|9|", and rows for directories 1, 5
            // and 9 match.
            if (DirID != null)
            {
                sql +=
                    "  And A.DirID IN( \n" +
                    "Select B.DirID  From System_Directory A \n" +
                    "Left Join System_Directory B \n" +
                    "ON (A.AncestorID+Convert(varchar(20),A.DirID)+'|') Like '%|'+Convert(varchar(20),B.DirID)+'|%' \n" +
                    "Where A.DirID=@DirID \n" +
                    ")\n";
            }
            ParameterList parList = new ParameterList();
            // @DirID is always added, as DBNull when DirID is null, because the SELECT list refers
            // to @DirID even when there is no filter.
            parList.addParameter("@DirID", SqlDbType.BigInt, 0, (object)DirID ?? DBNull.Value);
            DataTable dt = new DataTable();
            DataSource.Query(sql, parList, dt);
            parList.clareParameters();
            return dt;
        }
        /// <summary>
        /// 查看是否存在权限记录
        /// </summary>
        /// <param name="KnowledgeIDs">知识编号列表</param>
        /// <returns></returns>
        public DataTable QueryEditRight(string KnowledgeIDs)
        {
            // The list is normalised once and reused in all five IN clauses.
            KnowledgeIDs = ToIdList(KnowledgeIDs);
            // The result is the set of listed documents the user may edit through everyone, their
            // own user ID, their department, one of their roles, or authorship in
            // knowledge_document. UNION removes duplicate IDs.
            string sql = "Select KnowledgeID From Knowledge_UserRight Where KnowledgeID IN(" + KnowledgeIDs + ") And  [Type]=0 And Rights=2 \n" +
                "union \n" +
                "Select KnowledgeID From Knowledge_UserRight Where KnowledgeID IN(" + KnowledgeIDs + ")  And  [Type]=1 And Rights=2 And ID=@UserID \n" +
                "union \n" +
                "Select KnowledgeID From Knowledge_UserRight Where KnowledgeID IN(" + KnowledgeIDs + ")  And  [Type]=2 And Rights=2 And ID IN(Select DepartmentID From System_Users Where UserID=@UserID) \n" +
                "union \n" +
                "Select KnowledgeID From Knowledge_UserRight Where  KnowledgeID IN(" + KnowledgeIDs + ")  And  [Type]=3 And Rights=2 And ID IN(Select RoleID From System_RoleUser Where UserID=@UserID) \n" +
                "Union \n" +
                "Select KnowledgeID From knowledge_document Where  KnowledgeID IN(" + KnowledgeIDs + ") And UserID=@UserID \n";
            ParameterList parList = new ParameterList();
            // The user comes from the session, so the same rule applies as in DocumentRights: a
            // missing Session["UserID"] throws.
            parList.addParameter("@UserID", SqlDbType.Int, 0, HttpContext.Current.Session["UserID"].ToString());
            DataTable dt = new DataTable();
            DataSource.Query(sql, parList, dt);
            parList.clareParameters();
            return dt;
        }
        /// <summary>
        /// 某个知识编号的权限
        /// </summary>
        /// <param name="knowledgeId"></param>
        /// <returns></returns>
        public DataTable query(string knowledgeId)
        {
            // Unlike find, this query labels all three rights codes, and it joins names by
            // principal type as QueryCatalogRight does.
            string sql = "SELECT A.*, \n case \n when A.Type=1 then '人力资源' \n when a.type=2 then '部门'  \n when a.type=3 then '角色'  \n when A.type=0 then '所有人' end as TypeName, \n case \n when A.Type=1 then B.UserName \n when a.type=2 then C.DepartmentName  \n when a.type=3 then D.RoleName  \n when A.type=0 then '所有人' end as UserName, \n case when A.rights=1 then '查看' when A.rights=2 then '编辑'  when A.rights=3 then '下载' end as rightsName \n from Knowledge_UserRight A \n left join system_users B on A.Id = B.UserId  And A.type=1 \n left join system_department C on A.Id = C.DepartmentId And A.type=2 \n left join system_roles D on  A.Id = D.RoleId  And A.type=3 \n";
            ParameterList parList = new ParameterList();
            // A null knowledgeId adds no filter and returns every rights row. Otherwise the ID is
            // bound as a parameter.
            if (knowledgeId != null)
            {
                sql += "  where A.knowledgeId = @KnowledgeID\n";
                parList.addParameter("@KnowledgeID", SqlDbType.VarChar, 50, knowledgeId);
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, parList, dt);
            parList.clareParameters();
            return dt;
        }
        /// <summary>
        /// 新增文档权限
        /// </summary>
        /// <param name="KonwledgeID"></param>
        /// <param name="UserPower"></param>
        public ReturnCode Add(long KonwledgeID, string UserPower)
        {
            //解析查询的权限
            string[] UserPowerArray = UserPower.Split(PublicFunction.ars);
            // Each entry found by splitting on PublicFunction.ars becomes one INSERT in a single
            // batch. Every entry must give Type, Rights and ID keys to Str2HashTable, and a
            // missing key throws on ToString.
            StringBuilder Sql = new StringBuilder();
            ParameterList parList = new ParameterList();
            // All inserts in the batch share this one document ID parameter.
            parList.addParameter("@KnowledgeID", SqlDbType.BigInt, 0, KonwledgeID);
            // The loop index suffixes every parameter name so entries do not collide, for example
            // @Type0 and @Type1. Empty entries are skipped but still use up an index, so the names
            // can jump from @Type0 to @Type2.
            for (int i = 0; i < UserPowerArray.Length; i++)
            {
                if (!string.IsNullOrEmpty(UserPowerArray[i]))
                {
                    Hashtable ht = PublicFunction.Str2HashTable(UserPowerArray[i]);
                    string Type = ht["Type"].ToString();
                    string Rights = ht["Rights"].ToString();
                    // Single quotes are stripped from the principal ID before it is bound.
                    string ID = ht["ID"].ToString().Replace("'", "");
                    Sql.Append("Insert Into Knowledge_UserRight(KnowledgeID,[Type],ID,Rights)\n" +
                        "Select @KnowledgeID,@Type" + i + ",@ID" + i + ",@Rights" + i + " \n");
                    parList.addParameter("@Type" + i, SqlDbType.VarChar, 50, Type);
                    parList.addParameter("@ID" + i, SqlDbType.VarChar, 50, ID);
                    parList.addParameter("@Rights" + i, SqlDbType.VarChar, 50, Rights);
                }
            }
            // When no entry produced an insert, no SQL runs and a default ReturnCode is returned.
            if (Sql.Length > 0)
            {
                return DataSource.Execute(Sql.ToString(), parList);
            }
            return new ReturnCode();
        }

        /// <summary>
        /// 文档添加权限
        /// </summary>
        /// <param name="knowledgeId"></param>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <param name="rights"></param>
        /// <param name="dirId"></param>
        /// <param name="addType"></param>
        /// <returns></returns>
        public int add(string knowledgeId, string type, string id, string rights, string dirId, string addType)
        {
            // This is an upsert. It counts rows with the same principal ID and Type, scoped by
            // document when addType is "1" and by directory otherwise, then inserts when the count
            // is zero or updates the rights when it is not.
            string sql = " declare @count int \n DECLARE @returncode int \n";
            // A null addType throws here.
            if (addType.Equals("1"))//文档
            {
                sql += " select @count=count(*) from Knowledge_UserRight where id = @ID and knowledgeid= @KnowledgeID And Type=@Type \n";
            }
            else {
                sql += " select @count=count(*) from Knowledge_UserRight where id = @ID and dirId= @DirID And Type=@Type \n";
            }
            // The insert writes both knowledgeid and dirId. Null arguments were turned into empty
            // strings in the parameters below.
            sql += " if (IsNull(@count,0)=0) begin \n insert into Knowledge_UserRight(knowledgeid,type,id,rights,dirId) \n values(@KnowledgeID,@Type,@ID,@Rights,@DirID) \n end else  begin \n";
            if (addType.Equals("1"))//文档
            {
                sql += " update Knowledge_UserRight set rights = @Rights where knowledgeid=@KnowledgeID and id=@ID And Type=@Type \n";
            }
            else
            {
                sql += " update Knowledge_UserRight set rights = @Rights where dirId=@DirID and id=@ID And Type=@Type\n";
            }
            // The caller receives err.Code from Query, not this selected 100.
            sql += " end \n SELECT @returncode=100 \n SELECT returncode=@returncode";
            ParameterList parList = new ParameterList();
            parList.addParameter("@KnowledgeID", SqlDbType.VarChar, 50, knowledgeId ?? "");
            parList.addParameter("@Type", SqlDbType.VarChar, 50, type ?? "");
            parList.addParameter("@ID", SqlDbType.VarChar, 50, id ?? "");
            parList.addParameter("@Rights", SqlDbType.VarChar, 50, rights ?? "");
            parList.addParameter("@DirID", SqlDbType.VarChar, 50, dirId ?? "");
            DataTable dt = new DataTable();
            ReturnCode err = DataSource.Query(sql, parList, dt);
            parList.clareParameters();

            return err.Code;
        }

        /// <summary>
        /// 文档添加权限
        /// </summary>
        /// <param name="knowledgeID"></param>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <param name="rights"></param>
        /// <returns></returns>
        public int add(string knowledgeID, string type, string id, string rights)
        {
            // This is the document-only form of the upsert, with a match on ID, KnowledgeID and
            // Type. No dirId is written, and the call goes through Execute rather than Query.
            string sql = " declare @count int \n select @count=count(*) from Knowledge_UserRight where  id = @ID and knowledgeid= @KnowledgeID And Type=@Type \n IF (IsNull(@count,0)=0) \n Begin \n insert into Knowledge_UserRight(knowledgeid,type,id,rights) \n values(@KnowledgeID,@Type,@ID,@Rights) \n End \n Else \n Begin \n" +
                    " update Knowledge_UserRight set rights = @Rights where id = @ID and knowledgeid= @KnowledgeID And Type=@Type \n";
            sql += " End \n";
            ParameterList parList = new ParameterList();
            parList.addParameter("@KnowledgeID", SqlDbType.VarChar, 50, knowledgeID ?? "");
            parList.addParameter("@Type", SqlDbType.VarChar, 50, type ?? "");
            parList.addParameter("@ID", SqlDbType.VarChar, 50, id ?? "");
            parList.addParameter("@Rights", SqlDbType.VarChar, 50, rights ?? "");
            ReturnCode err = DataSource.Execute(sql, parList);
            parList.clareParameters();

            return err.Code;
        }


        /// <summary>
        /// 删除权限
        /// </summary>
        /// <param name="knowledgeId"></param>
        /// <param name="userId"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public int delete(string knowledgeId, string userId,string type)
        {
            // Removes one principal's right row for a document. Type is needed because user,
            // department and role IDs can share the same number.
            string sql = "-- DELETE From Knowledge_BrowseStat WHERE knowledgeId = @KnowledgeID and userId =@UserID \n" +
                    " DELETE From Knowledge_UserRight WHERE knowledgeId = @KnowledgeID and Id =@UserID And type=@Type \n" +
                    " SELECT returncode = 100 ";
            ParameterList parList = new ParameterList();
            parList.addParameter("@KnowledgeID", SqlDbType.VarChar, 50, knowledgeId ?? "");
            parList.addParameter("@UserID", SqlDbType.VarChar, 50, userId ?? "");
            parList.addParameter("@Type", SqlDbType.VarChar, 50, type ?? "");
            ReturnCode err = DataSource.Execute(sql,parList);
            parList.clareParameters();
            return err.Code;
        }

        /// <summary>
        /// 删除权限
        /// </summary>
        /// <param name="knowledgeId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public int delete(string knowledgeId, string userId)
        {
            // Removes the user's browse stats for the document, then every rights row whose Id
            // matches, whatever its Type.
            string sql = " DELETE From Knowledge_BrowseStat WHERE knowledgeId = @KnowledgeID and userId =@UserID \n" +
                    " DELETE From Knowledge_UserRight WHERE knowledgeId = @KnowledgeID and Id =@UserID \n" +
                    " SELECT returncode = 100 ";
            ParameterList parList = new ParameterList();
            parList.addParameter("@KnowledgeID", SqlDbType.VarChar, 50, knowledgeId ?? "");
            parList.addParameter("@UserID", SqlDbType.VarChar, 50, userId ?? "");
            DataTable dt = new DataTable();
            ReturnCode err = DataSource.Query(sql, parList, dt);
            parList.clareParameters();
            // When the call succeeds, the code is replaced by the returncode column of the first
            // result row, which is 100. When it fails, err goes to PublicFuction.PopMsg and its
            // code is returned.
            if (err.Code > 0)
            {
                err.Code = System.Convert.ToInt32(dt.Rows[0]["returncode"].ToString());
            }
            else
            {
                PublicFuction.PopMsg(err);
            }
            return err.Code;
        }
        /// <summary>
        /// 删除权限
        /// </summary>
        /// <param name="dirId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public int delete2(string dirId, string userId)
        {
            // The directory counterpart of the two-argument delete. It matches rows by dirId and
            // Id with no Type condition.
            string sql = " DELETE From Knowledge_UserRight WHERE dirId = @DirID and Id =@UserID \n" +
                    " SELECT returncode = 100 ";
            ParameterList parList = new ParameterList();
            parList.addParameter("@DirID", SqlDbType.VarChar, 50, dirId ?? "");
            parList.addParameter("@UserID", SqlDbType.VarChar, 50, userId ?? "");
            DataTable dt = new DataTable();
            ReturnCode err = DataSource.Query(sql, parList, dt);
            parList.clareParameters();
            if (err.Code > 0)
            {
                err.Code = System.Convert.ToInt32(dt.Rows[0]["returncode"].ToString());
            }
            else
            {
                PublicFuction.PopMsg(err);
            }
            return err.Code;
        }
        /// <summary>
        /// 知识组件点击退回时，删除该组件的编辑权限
        /// </summary>
        /// <param name="CID"></param>
        /// <returns></returns>
        public int delete(string CID)
        {
            // CID accepts a comma-separated list. Empty or unparsable input turns into -1.
            string sql = " DELETE From Knowledge_UserRight WHERE CID IN ("+ToIdList(CID)+") \n" +
                    " SELECT returncode = 100 ";
            DataTable dt = new DataTable();
            // All values are already inside the SQL text, so no parameter list is passed.
            ReturnCode err = DataSource.Query(sql, null, dt);
            if (err.Code > 0)
            {
                err.Code = System.Convert.ToInt32(dt.Rows[0]["returncode"].ToString());
            }
            else
            {
                PublicFuction.PopMsg(err);
            }
            return err.Code;
        }
        /// <summary>
        /// 将逗号分隔的编号列表整理为纯数字列表
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        private static string ToIdList(string ids)
        {
            // Only items that long.TryParse accepts after trimming are kept, and they are
            // re-rendered, so the output holds only signed integers. For example, " 3, x,07 ,-2"
            // becomes "3,7,-2".
            List<string> list = new List<string>();
            if (!string.IsNullOrEmpty(ids))
            {
                foreach (string item in ids.Split(','))
                {
                    long value;
                    if (long.TryParse(item.Trim(), out value))
                    {
                        list.Add(value.ToString());
                    }
                }
            }
            // An input with nothing usable gives "-1", which keeps IN(...) and = clauses
            // syntactically valid instead of empty.
            return list.Count > 0 ? string.Join(",", list) : "-1";
        }
    }
}

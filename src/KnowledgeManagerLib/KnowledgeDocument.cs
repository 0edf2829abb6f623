/*
 * Reads and writes knowledge documents stored in Knowledge_Document, layered on BusinessBase with
 * that table name. Reads either send SQL text through COSystemLib.DataSource.Query or run stored
 * procedures through RunProc, filling a DataTable or DataSet that is returned to the caller.
 * Inserts and updates collect values in the inherited Parameters list and commit them with
 * base.submit. Other writes run SQL directly through Execute or Query. Document visibility is
 * built in SQL from the creator, document-level grants in Knowledge_UserRight by type (0 everyone,
 * 1 the user, 2 the user's department, 3 the user's roles) and directory-level grants from
 * getUserRight. Several methods take the current user from the web session or SystemUsers.UserID,
 * so they only work inside a request.
 */
using System;
using System.Collections;
using COSystemLib;
using COSystemLib.Base;
using COSystemLib.Ado;
using COSystemLib.Tools;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using KnowledgeManagerLib.Entity;
using System.Data;
namespace KnowledgeManagerLib
{
    /// <summary>
    /// 共享信息
    /// </summary>
    public class KnowledgeDocument : COSystemLib.BusinessBase
    {
        /// <summary>
        /// Passes the table name to the base class; base.TableName and base.submit both act on this
        /// table.
        /// </summary>
        public KnowledgeDocument()
            : base("Knowledge_Document")
        {
        }

        /// <summary>
        /// 知识文档首页查询
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public System.Data.DataTable HomePage(System.Collections.Hashtable ht)
        {
            // A caller-supplied @UserID is kept. Otherwise the logged-in user's ID is added, which
            // changes the caller's Hashtable.
            if (ht["@UserID"] == null)
                ht.Add("@UserID", COSystemLib.Ado.SystemUsers.UserID);
            // Each Hashtable key becomes a parameter name, so keys must carry the '@' prefix the
            // procedure expects.
            COSystemLib.Base.ParameterList pl = COSystemLib.Base.PublicFunction.Hashtable2Pl(ht);
            System.Data.DataTable resultTable = new System.Data.DataTable();
            COSystemLib.DataSource.RunProc("Office_Knowledge_HomePage", pl, resultTable);
            return resultTable;
        }

        /// <summary>
        /// 知识文档用户目录过滤SQL
        /// </summary>
        public static string getUserRight
        {
            get
            {
                // Returns the DirIDs a user may see through directory-level grants (DirID>0) of
                // any of the four grant types. The outer join matches a directory when its full
                // path, AncestorID plus its own DirID plus '|', contains '|grantDir|', so a grant
                // also covers every descendant. Example: if AncestorID is '|1|5|' and DirID is 9,
                // the path '|1|5|9|' matches grants on 1, 5 or 9. The WHERE on R.DirID drops
                // directories with no match. The fragment uses @UserID, so the enclosing batch
                // must declare it, as queryDocument does.
                return @"
  Select A.DirID From System_Directory A 
  Left join (		
  	Select DirID From Knowledge_UserRight Where DirID>0 And Type=1 And ID=@UserID	
		Union 
		Select DirID From Knowledge_UserRight Where DirID>0 And Type=2 And ID IN(Select DepartmentID From System_Users Where UserID=@UserID  )
		Union 
		Select DirID From Knowledge_UserRight Where DirID>0 And Type=3 And ID IN(Select RoleID From System_RoleUser Where UserID=@UserID )
		Union
		Select DirID From Knowledge_UserRight Where DirID>0 And Type=0 
		) R 
  	    ON A.AncestorID + convert(varchar(20),A.DirID) + '|'  like +'%|'+convert(varchar(20),R.DirID)+'|%'  
  	    Where R.DirID>0		
";
            }
        }

        /// <summary>
        /// 查询知识目录
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public System.Data.DataTable GetCatalog(string Condition)
        {
            // WHERE 1=1 lets the caller's Condition be appended as-is, provided it starts with
            // AND.
            string strSqlDoc = @" 
 Select * From System_Directory Where 1=1 
";
            if (Condition != null)
            {
                // Condition is inserted as raw SQL text and no parameters are sent, so it must be
                // a complete clause with its values written inline.
                strSqlDoc += Condition;
            }
            System.Data.DataTable searchTableCommon = new System.Data.DataTable();
            COSystemLib.DataSource.Query(strSqlDoc, null, searchTableCommon);
            return searchTableCommon;
        }
        /// <summary>
        /// 查询目录的文档
        /// </summary>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public System.Data.DataTable QueryUserDirctoryCount(string UserID)
        {
            // The table is created before the try, so the method returns an empty or partly filled
            // table when the procedure throws. A caller cannot tell a failure from a result with
            // no rows.
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                COSystemLib.Base.ParameterList paramList = new COSystemLib.Base.ParameterList();
                //先取当前用户的ID
                paramList.addParameter("@UserID", SqlDbType.BigInt, 20, UserID);
                COSystemLib.DataSource.RunProc("Office_Knowledge_DirctoryReadCount", paramList, dt);
                // Clears the list after the run. The table has already been filled at this point.
                paramList.clareParameters();
                return dt;
            }
            catch
            {
                return dt;
            }

        }
        /// <summary>
        /// 根据dirId 取得对应的新知识库数量
        /// </summary>
        /// <param name="dirId"></param>
        /// <returns></returns>
        public string countNew(string dirId, string userId)
        {
            // Counts pairs of documents and Knowledge_BrowseStat rows with ReadCount>0, not all
            // documents. COUNT(*) always yields exactly one row, with 0 when nothing matches, so
            // Rows[0] below exists after a successful query.
            string strSql = @"SELECT countNew=ISNULL(count(*),0) from knowledge_document a,Knowledge_BrowseStat b  WHERE 1=1 And a.knowledgeid = b.knowledgeid And b.ReadCount>0";
            COSystemLib.Base.ParameterList pl = new COSystemLib.Base.ParameterList();
            // Each filter is optional. With both dirId and userId null, every browse row that has
            // been read is counted.
            if (dirId != null)
            {
                strSql = strSql + "  AND a.knowledgecatalog = @DirID\n";
                pl.addParameter("@DirID", SqlDbType.VarChar, 50, dirId);
            }
            if (userId != null)
            {
                strSql = strSql + "  AND b.userId = @UserID\n";
                pl.addParameter("@UserID", SqlDbType.VarChar, 50, userId);
            }
            System.Data.DataTable searchTableCommon = new System.Data.DataTable();
            COSystemLib.DataSource.Query(strSql, pl, searchTableCommon);
            // Returned as a string. Callers that need a number must parse it.
            return searchTableCommon.Rows[0]["countNew"].ToString();
        }

        /// <summary>
        /// 根据dirId 取得对应目录知识文档数量
        /// </summary>
        /// <param name="dirId"></param>
        /// <returns></returns>
        public int GetCountBydirId(string dirId)
        {
            // The NOLOCK hint reads without taking shared locks, so uncommitted inserts or deletes
            // can affect the count. COUNT(*) always returns one row.
            string strSql = @"SELECT countNew=ISNULL(count(*),0) from knowledge_document (nolock) WHERE knowledgecatalog = @DirID
";
            COSystemLib.Base.ParameterList pl = new COSystemLib.Base.ParameterList();
            pl.addParameter("@DirID", SqlDbType.VarChar, 50, dirId);
            System.Data.DataTable searchTableCommon = new System.Data.DataTable();
            COSystemLib.DataSource.Query(strSql, pl, searchTableCommon);
            return int.Parse(searchTableCommon.Rows[0]["countNew"].ToString());
        }

        /// <summary>
        /// 统计目录下个人有创建的知识数
        /// </summary>
        /// <returns></returns>
        public System.Data.DataTable MyDirCount()
        {
            System.Data.DataTable table = new System.Data.DataTable();
            // The batch declares @UserID from the session UserID, which is inserted as text. A
            // missing session value therefore throws before any query runs.
            string Sql = "Declare @UserID bigint \nSelect @UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + " \n";
            // Every directory is returned, including empty ones, through the left join. Count is
            // the number of documents the session user created there and is 0 when there are none.
            // Rows are ordered by AncestorID, the ancestor path column.
            Sql += "Select D.*,IsNull(G.Count,0) Count From System_Directory D Left Join (\nSelect A.knowledgeCatalog,Count(*) Count From knowledge_document A Where A.UserID=@UserID \n Group By A.knowledgeCatalog ) \n G On D.DirID=G.knowledgeCatalog \nOrder By D.AncestorID \n";
            COSystemLib.DataSource.Query(Sql, null, table);
            return table;
        }

        public DateTime GetMyLastAddKnowledgeDateTime(string userID)
        {
            // Takes the newest createdate of documents owned by userID.
            string strSql = "select top 1 createdate from knowledge_document where userid = @UserID order by createdate desc ";
            COSystemLib.Base.ParameterList pl = new COSystemLib.Base.ParameterList();
            pl.addParameter("@UserID", SqlDbType.VarChar, 50, userID);
            System.Data.DataTable searchTableCommon = new System.Data.DataTable();
            COSystemLib.DataSource.Query(strSql, pl, searchTableCommon);
            if (searchTableCommon == null || searchTableCommon.Rows.Count == 0)
            {
                // DateTime.MinValue stands for "no documents yet", so callers compare against it
                // rather than null.
                return DateTime.MinValue;
            }
            // Parses the text form of the value, which depends on the current culture matching the
            // one ToString used.
            return DateTime.Parse(searchTableCommon.Rows[0][0].ToString());
        }

        /// <summary>
        /// 查找文档
        /// </summary>
        /// <param name="dirId">目录Id</param>
        /// <param name="userId">用户Id</param>
        /// <param name="condition">自定义搜索条件</param>
        /// <returns></returns>
        public System.Data.DataTable findMyByDir(string dirId, string userId, string condition)
        {
            System.Data.DataTable resultTable = new System.Data.DataTable();
            COSystemLib.Base.ParameterList pl = new COSystemLib.Base.ParameterList();
            // The session UserID is written into a declared @UserID variable. For this reason the
            // owner filter below uses a separate @OwnerID parameter, since a second @UserID would
            // clash with the declared variable.
            string sql = @" 
 Declare @UserID bigint 
 Set @UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + @" 

 SELECT A.*,b.type,C.UserName FROM knowledge_document A 
 left join system_directory b on a.knowledgeCatalog =b.dirId 
 LEFT JOIN System_Users C ON A.UserId = C.UserID 
 WHERE 1=1 ";
            //整合用户权限查询
            if (!System.Web.HttpContext.Current.Session["UserName"].ToString().ToLower().Equals("admin"))
            {
                // Users whose session UserName is not "admin" (case-insensitive) see only
                // documents they created or that carry a document-level grant with Rights>0
                // matching them. Directory-level grants are not considered here.
                sql += @" And Exists(  Select 1 From (				Select B.KnowledgeID From  Knowledge_UserRight B Where  
						( 
							B.type=0 --所有人 
							or (B.type=1 And B.ID=@UserID) --人力资源 
							Or (B.Type=2 And Exists (Select 1 From System_Users Where UserID=@UserID  And Convert(varchar(20),B.ID)=System_Users.DepartmentID) ) --部门 
							Or (B.Type=3 And Exists(Select RoleID From System_RoleUser Where UserID=@UserID And B.ID=System_RoleUser.RoleID)) --角色 
						)  
					And IsNull(B.Rights,0) >0  
              Union 
             Select  A.KnowledgeID From knowledge_document A Where   A.UserID=@UserID 
          ) A1 Where A1.KnowledgeID=A.KnowledgeID 
) 
";
            }
            // userId restricts results to that owner. This is independent of the viewing user in
            // the session.
            if (userId != null)
            {
                sql = sql + " AND A.userId = @OwnerID\n";
                pl.addParameter("@OwnerID", SqlDbType.VarChar, 50, userId);
            }
            if (dirId != null)
            {
                sql = sql + " AND A.KnowledgeCatalog = @DirID\n";
                pl.addParameter("@DirID", SqlDbType.VarChar, 50, dirId);
            }
            // condition is appended verbatim after the other filters and must begin with AND. It
            // may refer to aliases A, b and C.
            if (condition != null)
            {
                sql = sql + condition + "\n";
            }
            // Newest documents come first.
            sql += " ORDER BY A.CreateDate desc ";
            COSystemLib.DataSource.Query(sql, pl, resultTable);
            return resultTable;
        }

        /// <summary>
        /// 获取知识库的首页最新文档
        /// </summary>
        /// <param name="DirID"></param>
        /// <param name="DepartmentID"></param>
        /// <param name="UserID"></param>
        /// <param name="TopNum"></param>
        /// <returns></returns>
        public System.Data.DataTable findDirTopKlowledge(string DirID, string DepartmentID, string UserID, string TopNum)
        {
            // Builds only the extra condition text. queryDocument supplies the base query, where D
            // is the document, C its directory and U its creator.
            StringBuilder strSql = new StringBuilder();
            // A DirID of null, "" or "0" means no directory filter. Otherwise a document matches
            // when its directory or any ancestor equals DirID, using the same '|id|' path pattern
            // as getUserRight. Quotes are doubled so the value stays inside the SQL literal.
            if (DirID != null && !DirID.Equals("0") && !DirID.Equals(""))
            {
                strSql.Append(" And (C.ancestorid + convert(varchar(20),C.DirID ) + '|'  like  '%|" + DirID.Replace("'", "''") + "|%' ) \n");
            }
            if (DepartmentID != null && !DepartmentID.Equals("") && !DepartmentID.Equals("0"))
            {
                // Matches documents whose creator belongs to DepartmentID or any department below
                // it in the department path.
                strSql.Append(" And U.UserID IN(Select UserID From System_Users Where DepartmentID IN( \n " +
                        "Select DepartmentID From System_Department Where Ancestorid + convert(varchar(20),DepartmentID ) + '|'  like  '%|" + DepartmentID.Replace("'", "''") + "|%' \n) ) \n"
                        );
            }
            else
            {
                // With no department given, results are limited to creators who share a department
                // with the session user.
                strSql.Append(" And U.UserID IN(Select UserID From System_Users Where DepartmentID IN(Select DepartmentID From System_Users Where UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + ") ) \n");
            }
            return queryDocument(strSql.ToString());

        }

        public KnowledgeManagerLib.Entity.DocumentList QueryList(Hashtable ht)
        {
            // Hashtable.Add throws if the caller already put @UserID in ht, so callers must leave
            // it out.
            ht.Add("@UserID", COSystemLib.Ado.SystemUsers.UserID);
            // When the current user ID is 1, @IsMy is forced to 1 whether or not the caller set
            // it.
            if (COSystemLib.Ado.SystemUsers.UserID == 1)
            {
                if (!ht.Contains("@IsMy"))
                {
                    ht.Add("@IsMy", 1);
                }
                else
                {
                    ht["@IsMy"] = 1;
                }
            }
            ParameterList pl = COSystemLib.Base.PublicFunction.Hashtable2Pl(ht);
            System.Data.DataSet resultSet = new System.Data.DataSet();
            // HR_Knowledge_Query fills a DataSet. The rows are read from table 0 and the total
            // count from the first cell of table 1.
            COSystemLib.DataSource.RunProc("HR_Knowledge_Query", pl, resultSet);
            return new KnowledgeManagerLib.Entity.DocumentList
            {
                List = new COSystemLib.Base.NSList<KnowledgeManagerLib.Entity.DocumentEntity>(resultSet.Tables[0]),
                Count = PublicFuction.CNullToInt(resultSet.Tables[1].Rows[0][0])
            };
        }

        /// <summary>
        /// 知识库展开查询方法
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public System.Data.DataTable Query(Hashtable ht)
        {
            // Same parameter setup as QueryList, including the forced @IsMy for user 1. The result
            // is the single DataTable the procedure fills. find and GetRightDoc depend on this
            // method.
            ht.Add("@UserID", COSystemLib.Ado.SystemUsers.UserID);
            if (COSystemLib.Ado.SystemUsers.UserID == 1)
            {
                if (!ht.Contains("@IsMy"))
                {
                    ht.Add("@IsMy", 1);
                }
                else
                {
                    ht["@IsMy"] = 1;
                }
            }
            ParameterList pl = COSystemLib.Base.PublicFunction.Hashtable2Pl(ht);
            System.Data.DataTable resultTable = new System.Data.DataTable();
            COSystemLib.DataSource.RunProc("HR_Knowledge_Query", pl, resultTable);
            return resultTable;
        }

        /// <summary>
        /// 知识库展开查询方法(带总记录数)
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public System.Data.DataTable Query(Hashtable ht, out int totalCount)
        {
            // Same setup again. The total is read from the second result set so the caller can
            // page over table 0.
            ht.Add("@UserID", COSystemLib.Ado.SystemUsers.UserID);
            if (COSystemLib.Ado.SystemUsers.UserID == 1)
            {
                if (!ht.Contains("@IsMy"))
                {
                    ht.Add("@IsMy", 1);
                }
                else
                {
                    ht["@IsMy"] = 1;
                }
            }
            ParameterList pl = COSystemLib.Base.PublicFunction.Hashtable2Pl(ht);
            System.Data.DataSet resultSet = new System.Data.DataSet();
            COSystemLib.DataSource.RunProc("HR_Knowledge_Query", pl, resultSet);
            totalCount = PublicFuction.CNullToInt(resultSet.Tables[1].Rows[0][0]);
            return resultSet.Tables[0];
        }

        /// <summary>
        /// 这里会把目录或没有执行用户存在不存在的数据删除
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public System.Data.DataTable GetRightDoc(System.Data.DataTable dt)
        {
            // A null or empty table is returned unchanged.
            if (dt == null) return dt;
            if (dt.Rows.Count == 0) return dt;
            Hashtable htTemp = new Hashtable();
            // The ID column of dt is joined by Table2Str and formatted by FormatIN into @RID, so
            // the procedure checks only these documents.
            htTemp.Add("@RID", PublicFuction.FormatIN(PublicFunction.Table2Str(dt, "ID")));
            // Re-runs the visibility query restricted to dt's IDs. The result holds the rows the
            // current user is allowed to see.
            System.Data.DataTable rightDoc = Query(htTemp);

            // n is the number of rows expected to be removed. Equal counts mean every row is
            // visible and nothing changes.
            int n = dt.Rows.Count - rightDoc.Rows.Count;
            int nDelSum = 0;
            if (n == 0) return dt;

            // Walks backwards so RemoveAt does not shift rows that have not been checked yet.
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                long p = PublicFuction.CNullToInt64(dt.Rows[i]["ID"]);
                // A row is dropped when nothing is visible, when its ID converts to 0, or when its
                // ID is absent from rightDoc.
                if (rightDoc.Rows.Count == 0 || (p == 0) || rightDoc.Select(string.Format("ID='{0}'", p.ToString())).Length == 0)
                {
                    dt.Rows.RemoveAt(i);
                    nDelSum++;
                }

                // Stops once n rows are gone. Example: 5 input rows and 3 visible rows give n=2,
                // and the loop returns right after the second removal.
                if (nDelSum == n) return dt;


            }

            return dt;




        }

        /// <summary>
        /// 查询文档
        /// </summary>
        /// <returns></returns>
        public System.Data.DataTable queryDocument(string Condition)
        {
            // Result columns: ReadCount is how often the session user opened each document in
            // Office_ReadLog, and CommentNum counts all users' comments. The isread label checks
            // creation first ('您创建', you created), then reads ('已阅读', read), and otherwise gives
            // '未阅读' (unread). A document is included if the user created it, if it has a
            // document-level grant of type 0 to 3 matching the user, or if its directory is
            // returned by getUserRight. The value of Rights is not checked.
            string SQL = @" 
 Declare @UserID bigint 
 Set @UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + @" 
Select D.*,IsNull(R.ReadCount,0) As ReadCount,IsNull(DC.CommentNum,0) As CommentNum,
	U.UserName As CreateUserName,C.DirName, 
 Case 
 when D.UserID=@UserID then '您创建' 
 when isnull(R.readcount,0)>0 then '已阅读' 
 else '未阅读' end as isread 
From Knowledge_Document D 
Left Join System_Users U on D.UserID=U.UserID 
Left Join System_Directory C on D.knowledgeCatalog =C.DirID 
Left Join ( 
 Select CID,IsNull(Count(*),0) AS ReadCount From Office_ReadLog 
 Where DataTable='Knowledge_Document' And ReadUserID=@UserID 
 Group by CID  
) R ON D.ID=R.CID 
Left Join ( 
Select CID,IsNull(Count(*),0) AS CommentNum From Office_Comment 
Where TableName='Knowledge_Document'  
Group by CID  
) DC On D.ID=DC.CID 
Where D.KnowledgeID IN( 
	Select D.KnowledgeID 
	From Knowledge_Document D 
	Where D.UserID =@UserID 
	Union 
  	Select KnowledgeID From Knowledge_UserRight Where KnowledgeID>0 And Type=1 And ID=@UserID	
		Union 
		Select KnowledgeID From Knowledge_UserRight Where KnowledgeID>0 And Type=2 And ID IN(Select DepartmentID From System_Users Where UserID=@UserID  )
		Union 
		Select KnowledgeID From Knowledge_UserRight Where KnowledgeID>0 And Type=3 And ID IN(Select RoleID From System_RoleUser Where UserID=@UserID )
		Union
		Select KnowledgeID From Knowledge_UserRight Where KnowledgeID>0 And Type=0 
	Union 
	Select D.KnowledgeID 
	From Knowledge_Document D 
	Where D.knowledgeCatalog IN(	
" + getUserRight + @"	) 
)
";
            // Condition is appended after the visibility clause and must start with AND. It can
            // use aliases D, U, C, R and DC, as findDirTopKlowledge does.
            if (Condition != null)
            {
                SQL = SQL + Condition + "\n";
            }
            SQL += " ORDER BY D.CreateDate desc \n";
            System.Data.DataTable resultTable = new System.Data.DataTable();

            COSystemLib.DataSource.Query(SQL, null, resultTable);
            return resultTable;
        }

        /// <summary>
        /// 查找未阅读文档
        /// </summary>
        /// <param name="dirId">目录Id</param>
        /// <param name="userId">用户Id</param>
        /// <param name="condition">自定义搜索条件</param>
        /// <returns></returns>
        public System.Data.DataTable findNewByDir(string dirId, string
            userId, string condition)
        {
            System.Data.DataTable resultTable = new System.Data.DataTable();
            System.Data.DataTable dirRightTable = new System.Data.DataTable();
            string sql;
            // With a directory given, this loads the grant rows in that directory whose ID equals
            // userId, whatever their type. The result decides which query shape follows.
            if (!(dirId == null || dirId.Equals("")))
            {
                sql = " select * from knowledge_userright where dirId=@DirID and Id=@UserID  ";
                COSystemLib.Base.ParameterList rightList = new COSystemLib.Base.ParameterList();
                rightList.addParameter("@DirID", SqlDbType.VarChar, 50, dirId);
                rightList.addParameter("@UserID", SqlDbType.VarChar, 50, userId);
                COSystemLib.DataSource.Query(sql, rightList, dirRightTable);
            }
            COSystemLib.Base.ParameterList pl = new COSystemLib.Base.ParameterList();
            pl.addParameter("@UserID", SqlDbType.VarChar, 50, userId);
            // isread is computed from Knowledge_BrowseStat here and puts "read" before "you
            // created", the reverse of queryDocument's order.
            sql = " select x.*,q.userName, \n case when isnull(w.readcount,0)>0 then '已阅读' when x.UserID=@UserID then '您创建' else '未阅读' end as isread, \n y.rights from knowledge_document x \n left join system_users q on x.userId=q.userId \n left join Knowledge_BrowseStat w on x.knowledgeid = w.knowledgeid and w.userid= @UserID \n";
            // Users with a grant row on the directory get every document there. rights comes from
            // their document-level grant or defaults to 1. Because the join requires d.id=@UserID,
            // isnull(d.id,@UserID) always equals @UserID, so x.userid!=y.userId excludes the
            // user's own documents.
            if (!(dirRightTable == null || dirRightTable.Rows.Count <= 0))
            {
                sql = sql + " Inner join ( \n select a.knowledgeId,isnull(d.id,@UserID) as userId ,isnull(d.rights,1) as rights from knowledge_document a \n left join Knowledge_UserRight d on a.knowledgeid = d.knowledgeid and d.id=@UserID \n where 1=1 ";
                if (!(dirId == null || dirId.Equals("")))
                {
                    sql = sql + " AND a.knowledgeCatalog =@DirID \n";
                }
                // Ends with WHERE 1=1 so the appended condition can start with AND, the same as in
                // the other branch.
                sql += " ) y on x.knowledgeid = y.knowledgeid and x.userid!=y.userId \n where 1=1 \n";
                if (condition != null)
                {
                    sql = sql + condition + "\n";
                }
            }
            else
            {
                // Without a directory grant, only documents where the user has a document-level
                // grant row with Rights equal to 1 are returned. The WHERE on y makes the left
                // join behave like an inner join.
                sql = sql + " Left Join  Knowledge_UserRight y on x.knowledgeid = y.knowledgeid and y.id=@UserID \n WHERE Y.Rights=1 \n";
                if (!(dirId == null || dirId.Equals("")))
                {
                    sql = sql + " AND x.KnowledgeCatalog = @DirID \n";
                }
                if (condition != null)
                {
                    sql = sql + condition + "\n";
                }
            }
            // @DirID is added only when both branches actually reference it, so the parameter list
            // matches the SQL.
            if (!(dirId == null || dirId.Equals("")))
            {
                pl.addParameter("@DirID", SqlDbType.VarChar, 50, dirId);
            }
            sql += " ORDER BY x.CreateDate desc \n";
            COSystemLib.DataSource.Query(sql, pl, resultTable);
            return resultTable;
        }

        /// <summary>
        /// 根据标题、日期、创建人、更新人、目录过滤进行搜索
        /// </summary>
        /// <returns></returns>
        public System.Data.DataTable find(string title, string beginDate, string endDate,
            string createUser, string updateUser, string dirId)
        {
            // Only non-empty arguments become procedure parameters. Empty ones are left out
            // entirely rather than sent as blanks.
            System.Collections.Hashtable ht = new System.Collections.Hashtable();
            if (!string.IsNullOrEmpty(title)) ht.Add("@Title", title);
            if (!string.IsNullOrEmpty(beginDate)) ht.Add("@Begin", beginDate);
            if (!string.IsNullOrEmpty(endDate)) ht.Add("@End", endDate);
            if (!string.IsNullOrEmpty(createUser)) ht.Add("@Users", createUser);
            if (!string.IsNullOrEmpty(updateUser)) ht.Add("@UpdateUserID", updateUser);
            if (!string.IsNullOrEmpty(dirId)) ht.Add("@DirID", dirId);
            // Goes through Query, which adds @UserID and applies the user-1 @IsMy rule.
            return Query(ht);
        }

        /// <summary>
        /// 根据ID查询一条记录
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public override COSystemLib.Base.ReturnCode findById(string Id)
        {
            // Loads one row by primary key ID. KnowledgeStatus 1 maps to '有效' (valid), 2 to '无效'
            // (invalid), anything else to ''. IsEffective 1 maps to '永久有效' (permanently valid).
            // PrecinctID is joined to CRM_HouseInfo by comparing both values as varchar.
            string strSql = @"SELECT 
A.*, case when a.KnowledgeStatus=1 then '有效' when a.KnowledgeStatus=2 then '无效'   
 else '' end as KnowledgeStatusName ,    
 case when a.IsEffective=1 then '永久有效' else '' end as IsEffectiveName,  C.Type,C.AncestorName,B.UserName,H.ResName,z.UserName as UpdateUserName 
From knowledge_document A
 LEFT JOIN System_Users B ON A.userId = B.userId 
 Left Join System_Directory C on A.knowledgeCatalog =C.DirID 
 Left Join CRM_HouseInfo H On CONVERT(varchar, H.ID)=CONVERT(varchar, A.PrecinctID)  
 Left Join System_Users Z On A.UpdateUserID = Z.userId  
 WHERE A.Id = @ID";
            COSystemLib.Base.ParameterList plist = new COSystemLib.Base.ParameterList();
            // Id is sent as BigInt, so it must be numeric text.
            plist.addParameter("@ID", System.Data.SqlDbType.BigInt, 8, Id);            
            // Fills the inherited dataSet field instead of returning a table. Callers read the row
            // from there after checking the ReturnCode.
            return COSystemLib.DataSource.Query(strSql, plist, dataSet);

        }

        public System.Data.DataTable Get(long id)
        {
            // id is a long, so only a number is inserted into the SQL. The directory name is
            // returned as CatalogName.
            string querySql = "select a.*,b.userName,c.DirName CatalogName from knowledge_document a left join System_Users b on a.UserID=b.UserID Left Join System_Directory C on A.knowledgeCatalog =C.DirID  where a.id =" + id;
            System.Data.DataTable resultTable = new System.Data.DataTable();
            COSystemLib.DataSource.Query(querySql, null, resultTable);
            return resultTable;
        }

        /// <summary>
        /// 通过得到最大业务编号得到文档编号,在文档编号前加文档
        /// </summary>
        /// <returns></returns>
        public string getCode()
        {
            string strSql = " declare @id varchar(8),@code varchar(20) \n";
            // Next code is max KnowledgeID + 1, zero-padded to 8 digits by adding 100000000 and
            // keeping the right 8 characters, then prefixed with '文档:'. Example: max 41 gives id
            // 42, then 100000042, then '文档:00000042'. An empty table gives '文档:00000001'.
            strSql += "  select @id = max(KnowledgeID)+1 from Knowledge_Document  \n select @code = '文档:'+  right(convert(varchar(20),100000000+IsNull(@id,1)),8)\n select @code as code \n";
            System.Data.DataTable searchTableCommon = new System.Data.DataTable();
            COSystemLib.DataSource.Query(strSql, null, searchTableCommon);
            if (searchTableCommon != null && searchTableCommon.Rows.Count > 0)
            {
                return searchTableCommon.Rows[0].ItemArray[0].ToString();
            }
            // null only when the query produced no row.
            return null;
        }

        /// <summary>
        /// 获取最大业务编号，如果无记录，返回初始编号
        /// </summary>
        /// <returns></returns>
        public override long getMaxBusinessId()
        {
            // ISNULL turns an empty table into 0, so one row comes back whenever the query
            // succeeds. Every add overload uses this value plus 1 as the new knowledgeId.
            string strSql = " SELECT ISNULL(MAX(knowledgeID),0) AS MaxID FROM " + base.TableName;
            System.Data.DataTable searchTableCommon = new System.Data.DataTable();
            COSystemLib.DataSource.Query(strSql, null, searchTableCommon);
            if (searchTableCommon != null && searchTableCommon.Rows.Count > 0)
            {
                return Convert.ToInt64(searchTableCommon.Rows[0].ItemArray[0]);
            }
            else
            {
                // Reached only when no row came back, for example after a failed query.
                return base.getMaxBusinessId();
            }
        }

        #region [验证你是否是该文档的创建者]

        /// <summary>
        /// 验证你是否是该文档的创建者
        /// </summary>
        /// <param name="CIDs"></param>
        /// <returns></returns>
        public bool VerifyMyPub(string CIDs)
        {
            // Returns true only when the query succeeded (Code>0) and none of the comma-separated
            // IDs belongs to someone other than the current user. IDs that do not exist do not
            // cause failure, and an empty list returns true.
            System.Data.DataTable dt = new System.Data.DataTable();
            Hashtable ht = new Hashtable();
            ht.Add("@UserID", COSystemLib.Ado.SystemUsers.UserID);
            ht.Add("@IDs", CIDs);
            COSystemLib.Base.ParameterList pl = COSystemLib.Base.PublicFunction.Hashtable2Pl(ht);
            // dbo.f_splitstr splits @IDs on commas into column F1.
            string SQL = " select 1 from Knowledge_Document Where UserID != @UserID And ID IN(Select F1 From dbo.f_splitstr(@IDs,',')) ";
            COSystemLib.Base.ReturnCode rk = COSystemLib.DataSource.Query(SQL, pl, dt);
            return rk.Code > 0 && (dt == null || dt.Rows.Count == 0);
        }
        #endregion

        /// <summary>
        /// 创建知识文档
        /// </summary>
        /// <param name="knowledgeCode">存储编码</param>
        /// <param name="catalog">文档目录</param>
        /// <param name="title">标题</param>
        /// <param name="keyword">关键字</param>
        /// <param name="userID">创建人登录ID</param>
        /// <param name="content">内容</param>
        /// <param name="typeId">知识文档类型Id</param>
        /// <param name="fileId">文件ID</param>
        /// <param name="outFileId">返回文件ID</param>
        /// <returns></returns>
        public long add(string knowledgeCode, string catalog, string title, string keyword
            , string userID, string content, string typeId, long fileId, out long outFileId)
        {
            // Text fields pass through UntrustedInput2Str before storage. Content is stored as
            // given.
            knowledgeCode = COSystemLib.Base.PublicFunction.UntrustedInput2Str(knowledgeCode);
            catalog = COSystemLib.Base.PublicFunction.UntrustedInput2Str(catalog);
            title = COSystemLib.Base.PublicFunction.UntrustedInput2Str(title);
            keyword = COSystemLib.Base.PublicFunction.UntrustedInput2Str(keyword);

            // The new knowledgeId is taken from the current maximum before the insert. It is what
            // the method returns on success, not the row's ID.
            long documentId = getMaxBusinessId() + 1;
            // A fileId of 0 or less allocates a new file ID and runs the upload for the
            // knowledge-document module under that ID.
            if (fileId <= 0)
            {
                fileId = new SystemFile().getFileId();
                new FileUoload().Upload(fileId, FileUoload.FILEMODULESOURCE.知识库文档);
            }
            // outFileId stays -1 unless the insert succeeds.
            outFileId = -1;
            // Values accumulate in base.Parameters and are written by submit as one INSERT into
            // the base table.
            base.Parameters.addParameter("@knowledgeId", PublicFuction.CNullToStr(documentId));
            base.Parameters.addParameter("@knowledgeCode", knowledgeCode);
            base.Parameters.addParameter("@knowledgeCatalog", catalog);
            base.Parameters.addParameter("@title", title);
            // Null optional fields are not added, so those columns get no value from this insert.
            if (keyword != null)
            {
                base.Parameters.addParameter("@keyWord", keyword);
            }
            if (userID != null)
            {
                base.Parameters.addParameter("@userID", userID);
            }
            if (content != null)
            {
                base.Parameters.addParameter("@content", content);
            }
            base.Parameters.addParameter("@typeId", typeId);
            base.Parameters.addParameter("@reply", "0");
            // createDate is the current time formatted as a culture-dependent string.
            base.Parameters.addParameter("@createDate", System.DateTime.Now.ToString());
            base.Parameters.addParameter("@fileID", PublicFuction.CNullToStr(fileId));
            long rs = base.submit(BusinessBase.OperatorType.INSERT);
            // A non-negative submit result counts as success and is replaced by the new
            // knowledgeId. A negative result is returned as-is.
            if (rs >= 0)
            {
                outFileId = fileId;

                rs = documentId;
            }
            return rs;
        }

        /// <summary>
        /// 创建知识文档(带有效期)
        /// </summary>
        /// <param name="knowledgeCode">存储编码</param>
        /// <param name="catalog">文档目录</param>
        /// <param name="title">标题</param>
        /// <param name="keyword">关键字</param>
        /// <param name="userID">创建人登录ID</param>
        /// <param name="content">内容</param>
        /// <param name="typeId">知识文档类型Id</param>
        /// <param name="fileId">文件ID</param>
        /// <param name="effectiveBeginDate">有效期开始时间</param>
        /// <param name="effectiveEndDate">有效期结束时间</param>
        /// <param name="knowledgeStatus">文档状态</param>
        /// <param name="isEffective">是否顺序有效</param>
        /// <param name="outFileId">返回文件ID</param>
        /// <returns></returns>
        public long add(string knowledgeCode, string catalog, string title, string keyword
            , string userID, string content, string typeId, long fileId,
            string precinctid, string effectiveBeginDate, string effectiveEndDate,
            string knowledgeStatus, string isEffective, out long outFileId)
        {
            // Same flow as the first overload, plus precinct, validity period and status fields.
            knowledgeCode = COSystemLib.Base.PublicFunction.UntrustedInput2Str(knowledgeCode);
            catalog = COSystemLib.Base.PublicFunction.UntrustedInput2Str(catalog);
            title = COSystemLib.Base.PublicFunction.UntrustedInput2Str(title);
            keyword = COSystemLib.Base.PublicFunction.UntrustedInput2Str(keyword);

            long documentId = getMaxBusinessId() + 1;
            if (fileId <= 0)
            {
                fileId = new SystemFile().getFileId();
                new FileUoload().Upload(fileId, FileUoload.FILEMODULESOURCE.知识库文档);
            }
            outFileId = -1;
            base.Parameters.addParameter("@knowledgeId", PublicFuction.CNullToStr(documentId));
            base.Parameters.addParameter("@knowledgeCode", knowledgeCode);
            base.Parameters.addParameter("@knowledgeCatalog", catalog);
            base.Parameters.addParameter("@title", title);
            if (keyword != null)
            {
                base.Parameters.addParameter("@keyWord", keyword);
            }
            if (userID != null)
            {
                base.Parameters.addParameter("@userID", userID);
            }
            if (content != null)
            {
                // Content is sent with an explicit NVarChar type here, unlike the first overload.
                base.Parameters.addParameter("@content", System.Data.SqlDbType.NVarChar, 0, content);
            }
            base.Parameters.addParameter("@typeId", typeId);
            base.Parameters.addParameter("@reply", "0");
            // precinctid must not be null, since ToString is called on it.
            base.Parameters.addParameter("@precinctid", precinctid.ToString());
            base.Parameters.addParameter("@createDate", System.DateTime.Now.ToString());
            base.Parameters.addParameter("@fileID", PublicFuction.CNullToStr(fileId));
            // Effective dates are stored only when non-empty.
            if (PublicFuction.CNullToStr(effectiveBeginDate) != "")
            {
                base.Parameters.addParameter("@effectiveBeginDate", effectiveBeginDate);
            }
            if (PublicFuction.CNullToStr(effectiveEndDate) != "")
            {
                base.Parameters.addParameter("@effectiveEndDate", effectiveEndDate);
            }
            // When isEffective converts to 1, the status is forced to "1" whatever the caller
            // passed.
            if (PublicFuction.CNullToInt(isEffective) == 1) knowledgeStatus = "1";
            base.Parameters.addParameter("@knowledgeStatus", knowledgeStatus);
            base.Parameters.addParameter("@isEffective", isEffective);
            long rs = base.submit(BusinessBase.OperatorType.INSERT);
            if (rs >= 0)
            {
                outFileId = fileId;

                rs = documentId;
            }
            return rs;
        }

        /// <summary>
        /// 创建知识文档
        /// </summary>
        /// <param name="knowledgeDocument">知识文档</param>
        /// <param name="outFileId">返回文件ID</param>
        /// <returns></returns>
        public long add(KnowledgeDocumentEntity knowledgeDocument, out long outFileId)
        {
            // The entity's own properties are overwritten with the sanitized values, so the
            // caller's object changes. Summary and NoticeUserName are sanitized here as well.
            knowledgeDocument.KnowledgeCode = COSystemLib.Base.PublicFunction.UntrustedInput2Str(knowledgeDocument.KnowledgeCode);
            knowledgeDocument.Catalog = COSystemLib.Base.PublicFunction.UntrustedInput2Str(knowledgeDocument.Catalog);
            knowledgeDocument.Title = COSystemLib.Base.PublicFunction.UntrustedInput2Str(knowledgeDocument.Title);
            knowledgeDocument.Keyword = COSystemLib.Base.PublicFunction.UntrustedInput2Str(knowledgeDocument.Keyword);
            knowledgeDocument.Summary = COSystemLib.Base.PublicFunction.UntrustedInput2Str(knowledgeDocument.Summary);
            knowledgeDocument.NoticeUserName = COSystemLib.Base.PublicFunction.UntrustedInput2Str(knowledgeDocument.NoticeUserName);

            long documentId = getMaxBusinessId() + 1;
            // A newly allocated file ID is written back into the entity.
            if (knowledgeDocument.FileId <= 0)
            {
                knowledgeDocument.FileId = new SystemFile().getFileId();
                new FileUoload().Upload(knowledgeDocument.FileId, FileUoload.FILEMODULESOURCE.知识库文档);
            }
            outFileId = -1;
            base.Parameters.addParameter("@knowledgeId", PublicFuction.CNullToStr(documentId));
            base.Parameters.addParameter("@knowledgeCode", knowledgeDocument.KnowledgeCode);
            base.Parameters.addParameter("@knowledgeCatalog", knowledgeDocument.Catalog);
            base.Parameters.addParameter("@title", knowledgeDocument.Title);
            if (knowledgeDocument.Keyword != null)
            {
                base.Parameters.addParameter("@keyWord", knowledgeDocument.Keyword);
            }
            if (knowledgeDocument.UserID != null)
            {
                base.Parameters.addParameter("@userID", knowledgeDocument.UserID);
            }
            if (knowledgeDocument.Content != null)
            {
                base.Parameters.addParameter("@content", System.Data.SqlDbType.NVarChar, 0, knowledgeDocument.Content);
            }
            base.Parameters.addParameter("@typeId", knowledgeDocument.TypeId);
            base.Parameters.addParameter("@reply", "0");
            base.Parameters.addParameter("@precinctid", knowledgeDocument.Precinctid.ToString());
            base.Parameters.addParameter("@createDate", System.DateTime.Now.ToString());
            base.Parameters.addParameter("@fileID", PublicFuction.CNullToStr(knowledgeDocument.FileId));
            if (PublicFuction.CNullToStr(knowledgeDocument.EffectiveBeginDate) != "")
            {
                base.Parameters.addParameter("@effectiveBeginDate", knowledgeDocument.EffectiveBeginDate);
            }
            if (PublicFuction.CNullToStr(knowledgeDocument.EffectiveEndDate) != "")
            {
                base.Parameters.addParameter("@effectiveEndDate", knowledgeDocument.EffectiveEndDate);
            }
            {
                // Status is always stored as given. Unlike the string overload, it is not forced
                // by IsEffective.
                base.Parameters.addParameter("@knowledgeStatus", knowledgeDocument.KnowledgeStatus);
            }
            base.Parameters.addParameter("@isEffective", knowledgeDocument.IsEffective);
            // Notice fields are always added, even when null.
            base.Parameters.addParameter("@NoticeUserID", knowledgeDocument.NoticeUserID);
            base.Parameters.addParameter("@NoticeUserName", knowledgeDocument.NoticeUserName);
            // Summary is stored only when non-empty.
            if (PublicFuction.CNullToStr(knowledgeDocument.Summary) != "")
            {
                base.Parameters.addParameter("@Summary", System.Data.SqlDbType.NVarChar, 0, knowledgeDocument.Summary);
            }
            long rs = base.submit(BusinessBase.OperatorType.INSERT);
            if (rs >= 0)
            {
                outFileId = knowledgeDocument.FileId;

                rs = documentId;
            }
            return rs;
        }

        /// <summary>
        /// 创建知识文档(用于在线编辑)
        /// </summary>
        /// <param name="knowledgeCode">存储编码</param>
        /// <param name="catalog">文档目录</param>
        /// <param name="title">标题</param>
        /// <param name="keyword">关键字</param>
        /// <param name="userID">创建人登录ID</param>
        /// <param name="content">内容</param>
        /// <param name="typeId">知识文档类型Id</param>
        /// <param name="outFileId">返回文件ID</param>
        /// <returns></returns>
        public long add(string knowledgeCode, string catalog, string title, string keyword
            , string userID, string content, string typeId, string editType, out long outFileId)
        {
            // Variant for online editing. It always allocates a fresh file ID, runs no upload, and
            // stores editType.
            knowledgeCode = COSystemLib.Base.PublicFunction.UntrustedInput2Str(knowledgeCode);
            catalog = COSystemLib.Base.PublicFunction.UntrustedInput2Str(catalog);
            title = COSystemLib.Base.PublicFunction.UntrustedInput2Str(title);
            keyword = COSystemLib.Base.PublicFunction.UntrustedInput2Str(keyword);

            long documentId = getMaxBusinessId() + 1;
            long fileId = new SystemFile().getFileId();
            outFileId = -1;
            base.Parameters.addParameter("@knowledgeId", PublicFuction.CNullToStr(documentId));
            base.Parameters.addParameter("@knowledgeCode", knowledgeCode);
            base.Parameters.addParameter("@knowledgeCatalog", catalog);
            base.Parameters.addParameter("@title", title);
            base.Parameters.addParameter("@editType", editType);
            if (keyword != null)
            {
                base.Parameters.addParameter("@keyWord", keyword);
            }
            if (userID != null)
            {
                base.Parameters.addParameter("@userID", userID);
            }
            if (content != null)
            {
                base.Parameters.addParameter("@content", content);
            }
            base.Parameters.addParameter("@typeId", typeId);
            base.Parameters.addParameter("@reply", "0");

            base.Parameters.addParameter("@createDate", System.DateTime.Now.ToString());
            base.Parameters.addParameter("@fileID", PublicFuction.CNullToStr(fileId));
            long rs = base.submit(BusinessBase.OperatorType.INSERT);
            if (rs >= 0)
            {
                outFileId = fileId;

                rs = documentId;
            }
            return rs;
        }

        /// <summary>
        /// 创建文档
        /// </summary>
        /// <param name="knowledgeCode"></param>
        /// <param name="catalog"></param>
        /// <param name="title"></param>
        /// <param name="userID"></param>
        /// <param name="typeId"></param>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public int add(string knowledgeCode, string catalog, string title
            , string userID, string typeId, string fileId)
        {
            // The return type is int, and the method inserts only when no document already has
            // this TypeId and FileId pair.
            knowledgeCode = COSystemLib.Base.PublicFunction.UntrustedInput2Str(knowledgeCode);
            catalog = COSystemLib.Base.PublicFunction.UntrustedInput2Str(catalog);
            title = COSystemLib.Base.PublicFunction.UntrustedInput2Str(title);
            System.Data.DataTable searchTableCommon = new System.Data.DataTable();
            string strSql = " select * from " + base.TableName +
                " Where TypeId=@TypeID and FileId=@FileID \n";
            COSystemLib.Base.ParameterList pl = new COSystemLib.Base.ParameterList();
            pl.addParameter("@TypeID", SqlDbType.VarChar, 50, typeId);
            pl.addParameter("@FileID", SqlDbType.VarChar, 50, fileId);
            COSystemLib.DataSource.Query(strSql, pl, searchTableCommon);
            // The duplicate check happens before the insert. An existing pair returns 0 without
            // writing.
            if (searchTableCommon.Rows.Count <= 0)
            {
                long documentId = getMaxBusinessId() + 1;

                base.Parameters.addParameter("@knowledgeId", PublicFuction.CNullToStr(documentId));
                base.Parameters.addParameter("@knowledgeCode", knowledgeCode);
                base.Parameters.addParameter("@knowledgeCatalog", catalog);
                base.Parameters.addParameter("@title", title);
                base.Parameters.addParameter("@userID", userID);
                base.Parameters.addParameter("@typeId", typeId);
                base.Parameters.addParameter("@reply", "0");
                // Unlike the other overloads, createDate is formatted through CDateToStr.
                base.Parameters.addParameter("@createDate", PublicFuction.CDateToStr(System.DateTime.Now));
                base.Parameters.addParameter("@fileID", PublicFuction.CNullToStr(fileId));
                // Submitted with LoggerType.RECORD. keyword and content are not part of this
                // insert.
                return base.submit(BusinessBase.OperatorType.INSERT, BusinessBase.LoggerType.RECORD);
            }
            else
            {
                return 0;
            }
        }

        public COSystemLib.Base.ReturnCode Del(Hashtable ht)
        {
            // ht must already hold @ID as a comma-separated list of row IDs and must not contain
            // @UserID.
            ht.Add("@UserID", COSystemLib.Ado.SystemUsers.UserID);
            COSystemLib.Base.ParameterList pl = COSystemLib.Base.PublicFunction.Hashtable2Pl(ht);
            // Soft delete: rows stay in the table and are marked with IsDel, the deleting user and
            // the time. Rights and browse stats are untouched.
            string Sql = " Update Knowledge_Document Set IsDel=1,DelUserID=@UserID,DelTime=GetDate() Where ID IN(Select F1 From dbo.f_splitstr(@ID,',')) ";
            return COSystemLib.DataSource.Execute(Sql, pl);
        }
        /// <summary>
        /// 删除知识文档
        /// </summary>
        /// <param name="knowledgeId">知识Id</param>
        /// <returns></returns>
        public int delete(string knowledgeId)
        {
            // Hard delete by knowledgeId, not row ID. Grant and browse rows are removed before the
            // document. The final SELECT supplies the value returned on success.
            string SQL = " DECLARE @knowledgeId  bigint \n SELECT @knowledgeId=@ID\n" +
                    " DELETE From Knowledge_UserRight WHERE knowledgeId =  @knowledgeId " +
                    " DELETE From Knowledge_BrowseStat WHERE knowledgeId = @knowledgeId " +
                    " DELETE From knowledge_Document WHERE knowledgeId = @knowledgeId " +
               "  SELECT returncode = 100 ";
            COSystemLib.Base.ParameterList pl = new COSystemLib.Base.ParameterList();
            pl.addParameter("@ID", SqlDbType.VarChar, 50, knowledgeId);
            System.Data.DataTable table = new System.Data.DataTable();
            COSystemLib.Base.ReturnCode rReturn = COSystemLib.DataSource.Query(SQL, pl, table);
            // On success, Code becomes the returncode selected at the end of the batch. On
            // failure, the error ReturnCode goes to PopMsg and its Code is returned.
            if (rReturn.Code > 0)
            {
                rReturn.Code = Convert.ToInt32(table.Rows[0]["returncode"].ToString());
            }
            else
            {
                COSystemLib.Base.PublicFuction.PopMsg(rReturn);
            }
            return rReturn.Code;
        }

        /// <summary>
        /// 删除知识文档
        /// </summary>
        /// <param name="CID">文档ID列表</param>
        /// <returns></returns>
        public int Delete2(string CID)
        {
            // Deletes by row IDs. Each statement looks up the knowledgeIds from the document rows
            // that still exist, so the document delete must run last. Run any earlier and the
            // other two subqueries would match nothing.
            string SQL = @"
 DELETE From Knowledge_UserRight WHERE  knowledgeId IN( 
      Select knowledgeId From  knowledge_Document Where ID IN(Select F1 From dbo.f_splitstr(@CID,',')) 
  ) 
 DELETE From Knowledge_BrowseStat WHERE knowledgeId IN( 
      Select knowledgeId From  knowledge_Document Where ID IN(Select F1 From dbo.f_splitstr(@CID,',')) 
  ) 
 DELETE From knowledge_Document WHERE knowledgeId IN( 
      Select knowledgeId From  knowledge_Document Where ID IN(Select F1 From dbo.f_splitstr(@CID,',')) 
  ) 
 SELECT returncode = 100 ";
            COSystemLib.Base.ParameterList pl = new COSystemLib.Base.ParameterList();
            // The ID list is sent as VarChar 8000, which caps its length.
            pl.addParameter("@CID", SqlDbType.VarChar, 8000, CID);
            System.Data.DataTable table = new System.Data.DataTable();
            COSystemLib.Base.ReturnCode rReturn = COSystemLib.DataSource.Query(SQL, pl, table);
            if (rReturn.Code > 0)
            {
                rReturn.Code = Convert.ToInt32(table.Rows[0]["returncode"].ToString());
            }
            else
            {
                COSystemLib.Base.PublicFuction.PopMsg(rReturn);
            }
            return rReturn.Code;
        }

        public COSystemLib.Base.ReturnCode Update(Hashtable ht, long ID)
        {
            // KnowledgeCode, Title, Keyword and Summary must be present and non-null, since
            // ToString is called on them. KnowledgeCatalog and the notice fields may be null. Keys
            // have no '@' prefix because GetUpdateSql builds the statement from them.
            ht["KnowledgeCode"] = COSystemLib.Base.PublicFunction.UntrustedInput2Str(ht["KnowledgeCode"].ToString());
            ht["Title"] = COSystemLib.Base.PublicFunction.UntrustedInput2Str(ht["Title"].ToString());
            ht["Keyword"] = COSystemLib.Base.PublicFunction.UntrustedInput2Str(ht["Keyword"].ToString());
            ht["KnowledgeCatalog"] = ht["KnowledgeCatalog"] == null ? null : COSystemLib.Base.PublicFunction.UntrustedInput2Str(ht["KnowledgeCatalog"].ToString());
            ht["Summary"] = COSystemLib.Base.PublicFunction.UntrustedInput2Str(ht["Summary"].ToString());
            ht["NoticeUserID"] = ht["NoticeUserID"] == null ? null : COSystemLib.Base.PublicFunction.UntrustedInput2Str(ht["NoticeUserID"].ToString());
            ht["NoticeUserName"] = ht["NoticeUserName"] == null ? null : COSystemLib.Base.PublicFunction.UntrustedInput2Str(ht["NoticeUserName"].ToString());
            // UpdateDate is added with the text GetDate(). Add throws if the caller already
            // supplied UpdateDate.
            ht.Add("UpdateDate", "GetDate()");
            // The UPDATE for row ID is built from the Hashtable and executed with no parameter
            // list.
            return COSystemLib.DataSource.Execute(COSystemLib.Base.PublicFunction.GetUpdateSql(ht, "Knowledge_Document", ID), null);

        }
        /// <summary>
        /// 更新某文档
        /// </summary>
        /// <param name="knowledgeCode">知识Code</param>
        /// <param name="title">标题</param>
        /// <param name="keyword">关键词</param>
        /// <param name="updateUserID">更新人ID</param>
        /// <param name="content">内容</param>
        /// <param name="Id">主键Id</param>
        /// <returns></returns>
        public int update(string knowledgeCode, string title, string keyword, string updateUserID, string content, long Id)
        {
            knowledgeCode = COSystemLib.Base.PublicFunction.UntrustedInput2Str(knowledgeCode);
            title = COSystemLib.Base.PublicFunction.UntrustedInput2Str(title);
            keyword = COSystemLib.Base.PublicFunction.UntrustedInput2Str(keyword);

            // Null knowledgeCode, keyword and content are left out, so those columns keep their
            // current values.
            if (knowledgeCode != null)
                base.Parameters.addParameter("@knowledgeCode", knowledgeCode);
            base.Parameters.addParameter("@title", title);
            if (keyword != null)
            {
                base.Parameters.addParameter("@keyword", keyword);
            }
            base.Parameters.addParameter("@updateUserID", updateUserID);
            if (content != null)
            {
                base.Parameters.addParameter("@content", content);
            }
            base.Parameters.addParameter("@updateDate", PublicFuction.CDateToStr(System.DateTime.Now));
            // Limits the UPDATE to the row whose ID equals Id. Id is a long, so only digits reach
            // the condition.
            base.Parameters.addConditions("AND", "ID=" + Convert.ToString(Id));
            return base.submit(BusinessBase.OperatorType.UPDATE);
        }

        /// <summary>
        /// 获取知识文档目录下所有文档及子目录信息
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <param name="dirctoryID">目录ID</param>
        /// <param name="pageSize">每页行数</param>
        /// <param name="currentPage">当前页</param>
        /// <param name="condition">查询条件(不带WHERE)</param>
        /// <param name="totalCount">总记录数</param>
        /// <returns></returns>
        public System.Data.DataTable GetSubDirctoryAndMyDocument(long userID, long dirctoryID, int pageSize, int currentPage, string condition, out int totalCount)
        {
            // condition is passed to the procedure as a parameter holding SQL without WHERE,
            // limited to 8000 characters.
            COSystemLib.Base.ParameterList pl = new COSystemLib.Base.ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 8, userID);
            pl.addParameter("@DirctoryID", SqlDbType.BigInt, 8, dirctoryID);
            pl.addParameter("@PageSize", SqlDbType.Int, 4, pageSize);
            pl.addParameter("@CurrentPage", SqlDbType.Int, 4, currentPage);
            pl.addParameter("@Condition", SqlDbType.VarChar, 8000, condition);
            //执行存储过程
            System.Data.DataSet resultds = new System.Data.DataSet();
            // The procedure must return two result sets: the page rows and then the total count in
            // the first cell.
            COSystemLib.DataSource.RunProc("System_GetSubDirctoryAndMyDocument", pl, resultds);
            totalCount = PublicFuction.CNullToInt(resultds.Tables[1].Rows[0][0]);
            return resultds.Tables[0];
        }



        /// <summary>
        /// 获取知识文档目录下所有文档及子目录信息
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <param name="dirctoryID">目录ID</param>
        /// <param name="pageSize">每页行数</param>
        /// <param name="currentPage">当前页</param>
        /// <param name="condition">查询条件(不带WHERE)</param>
        /// <param name="totalCount">总记录数</param>
        /// <returns></returns>
        public System.Data.DataTable GetSubDirctoryAndViewDocument(long userID, long dirctoryID, int pageSize, int currentPage, string condition, out int totalCount)
        {
            // Same parameters and result shape as GetSubDirctoryAndMyDocument, run against the
            // view-document procedure.
            COSystemLib.Base.ParameterList pl = new COSystemLib.Base.ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 8, userID);
            pl.addParameter("@DirctoryID", SqlDbType.BigInt, 8, dirctoryID);
            pl.addParameter("@PageSize", SqlDbType.Int, 4, pageSize);
            pl.addParameter("@CurrentPage", SqlDbType.Int, 4, currentPage);
            pl.addParameter("@Condition", SqlDbType.VarChar, 8000, condition);
            //执行存储过程
            System.Data.DataSet dataset = new System.Data.DataSet();
            COSystemLib.DataSource.RunProc("System_GetSubDirctoryAndViewDocument", pl, dataset);
            // The total comes from table 1, so the procedure must return it even for an empty
            // page.
            totalCount = PublicFuction.CNullToInt(dataset.Tables[1].Rows[0][0]);
            return dataset.Tables[0];
        }
    }
}

/*
 * Exercises KnowledgeDocument against the database seeded by Host.Reset, with user 2 signed in
 * unless a test calls SignIn. Documents are created with Host.AddDocument and visibility grants
 * with KnowledgeUserRight.add. Reads are logged with KnowledgeBrowseStat.read or written straight
 * into Office_ReadLog. The tests then check numbering, updates, hard and soft deletes, joined
 * lookups, searches, visibility rules, per-directory counts and paging. As the tests use them,
 * grant kinds are 0 for everyone, 1 for a user, 2 for a department and 3 for a role.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using Xunit;

namespace KnowledgeManagerLib.Tests
{
    public class KnowledgeDocumentTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own
        /// KnowledgeDocument.
        /// </summary>
        readonly KnowledgeDocument kd = new KnowledgeDocument();

        static long Doc(string title, long dir, long user)
        {
            return Host.AddDocument(title, dir, user);
        }

        /// <summary>
        /// Fails the test unless add reports a positive result. rights defaults to "1";
        /// AdminSeesAllInFindMyByDir passes "0" to get a grant that findMyByDir does not honour.
        /// </summary>
        static void Grant(long kid, string type, string id, string rights = "1")
        {
            Assert.True(new KnowledgeUserRight().add(kid.ToString(), type, id, rights) > 0);
        }

        /// <summary>
        /// Sorting makes the assertions independent of query order; tests that check order build
        /// the string themselves.
        /// </summary>
        static string Titles(DataTable t)
        {
            return string.Join(",", t.Rows.Cast<DataRow>().Select(r => r["Title"].ToString()).OrderBy(s => s));
        }

        /// <summary>
        /// sql is everything after FROM, so a caller may append a WHERE clause.
        /// </summary>
        static long Count(string sql)
        {
            return Convert.ToInt64(Host.Sql("SELECT COUNT(*) FROM " + sql).Rows[0][0]);
        }

        [Fact]
        public void AddNumbersAndCodesDocuments()
        {
            Host.Reset();
            long f;
            // Before any document exists the code carries number 1, zero-padded to eight digits
            // after the prefix; after the five documents added below it is 6.
            Assert.Equal("文档:00000001", kd.getCode());
            // Across the overloads, add returns the new document's number, 1 to 4 here. It also
            // returns through the out parameter the file ID it was given, 30.
            Assert.Equal(1, kd.add("c1", "5", "t1", "k", "2", "x", "1", 30L, out f));
            Assert.Equal(30, f);
            Assert.Equal(2, kd.add("c2", "5", "t2", "k", "2", "x", "1", 31L, "8", "2026-01-01", "2026-12-31", "2", "1", out f));
            KnowledgeDocumentEntity e = new KnowledgeDocumentEntity
            {
                KnowledgeCode = "c3", Catalog = "6", Title = "t3", UserID = "2", TypeId = "1", FileId = 32, Precinctid = "8",
                KnowledgeStatus = "2", IsEffective = "0", Summary = "s"
            };
            Assert.Equal(3, kd.add(e, out f));
            Assert.Equal(4, kd.add("c4", "6", "t4", null, "2", "<p/>", "1", "0", out f));
            // The six-argument overload returns 1 for c5 but 0 for c6, which repeats the same
            // trailing arguments, and the title list below has no c6.
            Assert.Equal(1, kd.add("c5", "6", "t5", "2", "9", "77"));
            Assert.Equal(0, kd.add("c6", "6", "t6", "2", "9", "77"));
            // getMaxBusinessId is expected to equal 5, the number of stored documents.
            Assert.Equal(5, kd.getMaxBusinessId());
            Assert.Equal("文档:00000006", kd.getCode());
            DataTable t = Host.Sql("SELECT Title, KnowledgeCatalog, FileID, PrecinctID, KnowledgeStatus, Summary, EffectiveEndDate "
                + "FROM Knowledge_Document ORDER BY KnowledgeID");
            Assert.Equal("t1,t2,t3,t4,t5", string.Join(",", t.Rows.Cast<DataRow>().Select(r => r["Title"])));
            // Row 1 is t2: its file ID, precinct and end date are stored in typed columns, and its
            // KnowledgeStatus ends up "1".
            Assert.Equal(31, Convert.ToInt64(t.Rows[1]["FileID"]));
            Assert.Equal(8, Convert.ToInt64(t.Rows[1]["PrecinctID"]));
            Assert.Equal("1", t.Rows[1]["KnowledgeStatus"]);
            Assert.Equal(new DateTime(2026, 12, 31), t.Rows[1]["EffectiveEndDate"]);
            // Row 2 is t3 from the entity overload, with its Summary and the catalog 6 taken from
            // Catalog.
            Assert.Equal("s", t.Rows[2]["Summary"]);
            Assert.Equal(6, Convert.ToInt64(t.Rows[2]["KnowledgeCatalog"]));
        }

        [Fact]
        public void UpdateEditsDocument()
        {
            Host.Reset();
            long id = Host.IdOf(Doc("a", 6, 2));
            // Keys are column names. The title containing parentheses must be stored as plain
            // text, and the empty EffectiveBeginDate must not make the call fail.
            Hashtable ht = new Hashtable
            {
                { "KnowledgeCode", "c" }, { "Title", "b()" }, { "Keyword", "kw" }, { "Summary", "s" }, { "EffectiveBeginDate", "" }
            };
            Assert.True(kd.Update(ht, id).Code > 0);
            DataRow r = kd.Get(id).Rows[0];
            Assert.Equal("b()", r["Title"]);
            Assert.Equal("s", r["Summary"]);
            // KnowledgeCatalog is not in the hashtable and keeps 6; UpdateDate is set to the
            // current time.
            Assert.Equal(6, Convert.ToInt64(r["KnowledgeCatalog"]));
            Assert.InRange((DateTime)r["UpdateDate"], DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            // The lower-case update returns 1, replaces Content and records user 3 as
            // UpdateUserID.
            Assert.Equal(1, kd.update("c2", "d", "kw2", "3", "<p>d</p>", id));
            r = kd.Get(id).Rows[0];
            Assert.Equal("d", r["Title"]);
            Assert.Equal("<p>d</p>", r["Content"]);
            Assert.Equal(3, Convert.ToInt64(r["UpdateUserID"]));
        }

        [Fact]
        public void DeleteRemovesDocuments()
        {
            Host.Reset();
            long a = Doc("a", 6, 2), b = Doc("b", 6, 2), c = Doc("c", 6, 2), d = Doc("d", 6, 2);
            // User 3 gets a grant on a and one read of it, so delete has grants and read
            // statistics to remove.
            Grant(a, "1", "3");
            new KnowledgeBrowseStat().read(a.ToString(), "3");
            Grant(b, "1", "3");
            // delete takes the KnowledgeID and reports success as 100. Afterwards a has no grants
            // and Knowledge_BrowseStat is empty.
            Assert.Equal(100, kd.delete(a.ToString()));
            Assert.Equal(0, Count("Knowledge_UserRight WHERE KnowledgeID = " + a) + Count("Knowledge_BrowseStat"));
            // Delete2 takes a comma list of primary IDs, hence IdOf. b's grant goes with it.
            Assert.Equal(100, kd.Delete2(Host.IdOf(b) + "," + Host.IdOf(c)));
            Assert.Equal(0, Count("Knowledge_UserRight"));
            // Del only soft-deletes: d stays in the table with IsDel set, user 2 as DelUserID and
            // a DelTime, while a, b and c are gone.
            Assert.True(kd.Del(new Hashtable { { "@ID", Host.IdOf(d).ToString() } }).Code > 0);
            DataTable t = Host.Sql("SELECT Title, IsDel, DelUserID, DelTime FROM Knowledge_Document");
            Assert.Equal("d", Titles(t));
            Assert.True(Convert.ToBoolean(t.Rows[0]["IsDel"]));
            Assert.Equal(2, Convert.ToInt64(t.Rows[0]["DelUserID"]));
            Assert.IsType<DateTime>(t.Rows[0]["DelTime"]);
        }

        [Fact]
        public void FindByIdAndGetOpenDocument()
        {
            Host.Reset();
            // House 8 gives precinct "8" a name to join. The document is created by user 2 and
            // then updated by user 3, with null passed for code, keyword and content.
            Host.Sql("INSERT INTO CRM_HouseInfo (ID, ResName) VALUES (8, N'A区')");
            long f;
            long id = Host.IdOf(kd.add("c", "6", "t", "k", "2", "x", "1", 30L, "8", "", "", "2", "1", out f));
            kd.update(null, "t", null, "3", null, id);
            // findById fills dataSet with the row joined to display values: status texts, the
            // directory's ancestor path, creator and updater names, and the house name. Get
            // exposes the creator as userName and the directory name as CatalogName.
            Assert.True(kd.findById(id.ToString()).Code > 0);
            DataRow r = kd.dataSet.Tables[0].Rows[0];
            Assert.Equal("有效", r["KnowledgeStatusName"]);
            Assert.Equal("永久有效", r["IsEffectiveName"]);
            Assert.Equal("制度|人事", r["AncestorName"]);
            Assert.Equal("lisi", r["UserName"]);
            Assert.Equal("A区", r["ResName"]);
            Assert.Equal("wangwu", r["UpdateUserName"]);
            r = kd.Get(id).Rows[0];
            Assert.Equal("lisi", r["userName"]);
            Assert.Equal("人事", r["CatalogName"]);
        }

        [Fact]
        public void QueryFindAndHomePageSearchDocuments()
        {
            Host.Reset();
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            Doc("alpha", 5, 2);
            long b = Doc("beta", 6, 3);
            Doc("gamma", 6, 3);
            // beta, user 3's document in directory 6, is granted to user 2, while gamma stays
            // invisible to user 2. Then user 2 reads beta twice and user 3 reads it once.
            Grant(b, "1", "2");
            KnowledgeBrowseStat stat = new KnowledgeBrowseStat();
            stat.read(b.ToString(), "2");
            stat.read(b.ToString(), "2");
            stat.read(b.ToString(), "3");
            // @Title matches part of a title.
            Assert.Equal("alpha", Titles(kd.Query(new Hashtable { { "@Title", "alp" } })));
            int total;
            // A @DirID 5 search also covers subdirectory 6, so beta is included; total counts the
            // matches.
            Assert.Equal("alpha,beta", Titles(kd.Query(new Hashtable { { "@DirID", 5 } }, out total)));
            Assert.Equal(2, total);
            Entity.DocumentList list = kd.QueryList(new Hashtable { { "@DirID", 6 } });
            Assert.Equal(1, list.Count);
            Assert.Equal("beta", list.List.Single().DocCode);
            // For beta the expected values are ReadCount 2, ReadNum 3 and MyReadNum 2. Three reads
            // were logged from two users, two of them by user 2.
            Assert.Equal("2,3,2", string.Join(",", list.List.Select(e => e.ReadCount + "," + e.ReadNum + "," + e.MyReadNum)));
            // A creation-date range of today matches beta; a range wholly in the past matches
            // nothing.
            Assert.Equal("beta", Titles(kd.find(null, today, today, "3", null, "6")));
            Assert.Equal("", Titles(kd.find(null, "2000-01-01", "2000-12-31", null, null, null)));
            // HomePage order is checked as returned: beta before alpha.
            Assert.Equal("beta,alpha", string.Join(",", kd.HomePage(new Hashtable()).Rows.Cast<DataRow>().Select(r => r["Title"])));
        }

        [Fact]
        public void SignedInUserSeesOwnAndGrantedDocuments()
        {
            Host.Reset();
            // mine belongs to user 2. granted is user 1's, granted to user 2. hidden is user 3's,
            // with no grant. other, in directory 5, is granted to everyone.
            Doc("mine", 6, 2);
            long b = Doc("granted", 6, 1);
            Doc("hidden", 6, 3);
            long d = Doc("other", 5, 3);
            Grant(b, "1", "2");
            Grant(d, "0", "0");
            // This read-log row, written the way another module would write it, marks granted as
            // read by user 2.
            Host.Sql("INSERT INTO Office_ReadLog (CID, DataTable, ReadUserID) VALUES (" + Host.IdOf(b) + ", 'Knowledge_Document', 2)");
            DataTable t = kd.queryDocument(null);
            Assert.Equal("granted,mine,other", Titles(t));
            // In ID order (mine, granted, other), isread gives "created by you", "read" and
            // "unread".
            Assert.Equal("您创建,已阅读,未阅读", string.Join(",", t.Rows.Cast<DataRow>().OrderBy(r => r["ID"]).Select(r => r["isread"])));
            Assert.Equal("granted,mine", Titles(kd.findDirTopKlowledge("5", null, "2", "10")));
            Assert.Equal("other", Titles(kd.findDirTopKlowledge("5", "20", "2", "10")));
            Assert.Equal("granted,mine", Titles(kd.findMyByDir("6", null, null)));
            Assert.Equal("granted", Titles(kd.findMyByDir("6", "1", null)));
            Assert.Equal("granted", Titles(kd.findNewByDir("6", "2", null)));
            // GetRightDoc filters the given table down to the documents user 2 may see, dropping
            // hidden.
            Assert.Equal("granted,mine,other", Titles(kd.GetRightDoc(Host.Sql("SELECT ID, Title FROM Knowledge_Document"))));
            new KnowledgeUserRight().add("", "1", "3", "1", "6", "2");
            Assert.Equal("granted,mine", Titles(kd.findNewByDir("6", "3", null)));
        }

        [Fact]
        public void DirectoriesAndCountsSummarizeDocuments()
        {
            Host.Reset();
            Doc("a", 5, 2);
            Doc("b", 6, 2);
            long c = Doc("c", 6, 3);
            Doc("d", 6, 3);
            Grant(c, "0", "0");
            new KnowledgeBrowseStat().read(c.ToString(), "2");
            // The condition selects directories whose AncestorID is '|5|', i.e. the children of 5.
            Assert.Equal("人事", kd.GetCatalog(" And AncestorID = '|5|'").Rows.Cast<DataRow>().Single()["DirName"]);
            // For user 2, directory 6 counts b and c, the two documents user 2 may see, and one
            // read, of c. d is user 3's with no grant and is left out.
            DataRow six = kd.QueryUserDirctoryCount("2").Select("DirID = 6").Single();
            Assert.Equal(2, Convert.ToInt32(six["DocCount"]));
            Assert.Equal(1, Convert.ToInt32(six["ReadCount"]));
            Assert.Equal("1", kd.countNew("6", "2"));
            // GetCountBydirId counts all three documents in directory 6, whatever user 2 may see.
            Assert.Equal(3, kd.GetCountBydirId("6"));
            // MyDirCount counts the signed-in user's own documents per directory: a in 5 and b in
            // 6.
            Assert.Equal("5:1,6:1", string.Join(",", kd.MyDirCount().Rows.Cast<DataRow>().Select(r => r["DirID"] + ":" + r["Count"])));
            Assert.InRange(kd.GetMyLastAddKnowledgeDateTime("2"), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            // User 4 has added nothing, which gives DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, kd.GetMyLastAddKnowledgeDateTime("4"));
            int total;
            // Directory 5 lists its subdirectory 人事 as a row beside user 2's own document a, and
            // total counts both.
            Assert.Equal("a,人事", Titles(kd.GetSubDirctoryAndMyDocument(2, 5, 10, 0, null, out total)));
            Assert.Equal(2, total);
            // Directory 6 has no subdirectory, so the view lists only the documents user 2 may
            // see, b and c.
            Assert.Equal("b,c", Titles(kd.GetSubDirctoryAndViewDocument(2, 6, 10, 0, null, out total)));
            Assert.Equal(2, total);
        }

        [Fact]
        public void VerifyMyPubChecksCreator()
        {
            Host.Reset();
            long a = Host.IdOf(Doc("a", 6, 2)), b = Host.IdOf(Doc("b", 6, 2)), c = Host.IdOf(Doc("c", 6, 3));
            // True only while every listed ID belongs to a document created by the signed-in user;
            // c is user 3's.
            Assert.True(kd.VerifyMyPub(a + "," + b));
            Assert.False(kd.VerifyMyPub(a + "," + c));
        }

        [Fact]
        public void VisibilityFollowsUserDepartmentRoleEveryoneAndAncestorGrants()
        {
            Host.Reset();
            Host.Sql("INSERT INTO System_Directory (DirID, DirName, AncestorID) VALUES (8, N'其他', '|')");
            // Each document in the new directory 8 is created by user 1 and gets one grant: to
            // user 2, to department 10, to role 7 or to everyone. none gets no grant.
            Grant(Doc("user", 8, 1), "1", "2");
            Grant(Doc("dept", 8, 1), "2", "10");
            Grant(Doc("role", 8, 1), "3", "7");
            Grant(Doc("all", 8, 1), "0", "0");
            Doc("none", 8, 1);
            Doc("dir", 6, 1);
            // A grant to user 3 on directory 5; through it user 3 sees dir, which lies in
            // subdirectory 6.
            Assert.True(new KnowledgeUserRight().add("0", "1", "3", "1", "5", "2") > 0);
            // User 2 is in department 10, user 4 holds role 7 and user 3 has only the directory
            // grant. For each user, queryDocument and Query must return the same titles.
            string[] seen = { "all,dept,user", "all,dir", "all,role" };
            string[] names = { "lisi", "wangwu", "zhaoliu" };
            for (int i = 0; i < 3; i++)
            {
                Host.SignIn(i + 2, names[i]);
                Assert.Equal(seen[i], Titles(kd.queryDocument(null)));
                Assert.Equal(seen[i], Titles(kd.Query(new Hashtable())));
            }
        }

        [Fact]
        public void AdminSeesAllInFindMyByDir()
        {
            Host.Reset();
            long a = Doc("a", 6, 3), b = Doc("b", 6, 3);
            Doc("c", 6, 2);
            Grant(a, "1", "2");
            // b's grant carries rights "0", which findMyByDir does not count, so user 2 sees a and
            // the own c only.
            Grant(b, "1", "2", "0");
            Assert.Equal("a,c", Titles(kd.findMyByDir("6", null, null)));
            // User 1 sees all three documents in findMyByDir and in Query without owning any of
            // them or holding any grant.
            Host.SignIn(1, "admin");
            Assert.Equal("a,b,c", Titles(kd.findMyByDir("6", null, null)));
            Assert.Equal("a,b,c", Titles(kd.Query(new Hashtable())));
        }

        [Fact]
        public void DelHidesDocumentsButKeepsThem()
        {
            Host.Reset();
            long a = Doc("a", 6, 2), b = Doc("b", 6, 3);
            Doc("c", 6, 2);
            Grant(b, "0", "0");
            long ia = Host.IdOf(a), ib = Host.IdOf(b);
            // Del accepts a comma list in @ID and hides both a and b from every list and count
            // below.
            Assert.True(kd.Del(new Hashtable { { "@ID", ia + "," + ib } }).Code > 0);
            Assert.Equal("c", Titles(kd.Query(new Hashtable())));
            Assert.Equal("c", Titles(kd.HomePage(new Hashtable())));
            Assert.Equal(1, kd.QueryList(new Hashtable()).Count);
            Assert.Equal(1, Convert.ToInt32(kd.QueryUserDirctoryCount("2").Select("DirID = 6").Single()["DocCount"]));
            int total;
            Assert.Equal("c", Titles(kd.GetSubDirctoryAndViewDocument(2, 6, 10, 0, null, out total)));
            Assert.Equal(1, total);
            // Get still returns the hidden a by its primary ID, and b's grant row is kept.
            Assert.Equal("a", Titles(kd.Get(ia)));
            Assert.Equal(1, Count("Knowledge_UserRight"));
        }

        [Fact]
        public void PagingAndTotals()
        {
            Host.Reset();
            for (int i = 1; i <= 5; i++)
            {
                Doc("p" + i, 5, 2);
            }
            Doc("q", 5, 3);
            int total;
            // The arguments are user, directory, page size and zero-based page index. Directory 5
            // holds subdirectory 人事 and user 2's p1 to p5, while q is user 3's and not counted, so
            // total is 6. Page 0 starts with the subdirectory and the newest document, page 2
            // holds p2 and p1, and page 3 is empty.
            DataTable t = kd.GetSubDirctoryAndMyDocument(2, 5, 2, 0, null, out total);
            Assert.Equal("人事,p5", string.Join(",", t.Rows.Cast<DataRow>().Select(r => r["Title"])));
            Assert.Equal(6, total);
            Assert.Equal("p2,p1", string.Join(",", kd.GetSubDirctoryAndMyDocument(2, 5, 2, 2, null, out total).Rows.Cast<DataRow>().Select(r => r["Title"])));
            Assert.Equal(6, total);
            Assert.Empty(kd.GetSubDirctoryAndMyDocument(2, 5, 2, 3, null, out total).Rows);
            // The title condition narrows the documents, but the subdirectory row still appears
            // and total counts it, giving 2.
            Assert.Equal("p3,人事", Titles(kd.GetSubDirctoryAndMyDocument(2, 5, 2, 0, " And A.Title = 'p3'", out total)));
            Assert.Equal(2, total);
        }

        [Fact]
        public void MissingDirectoryOrEmptyIdListDoesNoHarm()
        {
            Host.Reset();
            long a = Doc("a", 6, 2);
            Doc("b", 5, 2);
            Grant(a, "1", "3");
            new KnowledgeBrowseStat().read(a.ToString(), "3");
            // Empty or blank ID lists do no harm: Delete2 still reports 100, Del still succeeds
            // and VerifyMyPub gives true.
            Assert.Equal(100, kd.Delete2(""));
            Assert.True(kd.Del(new Hashtable { { "@ID", " , " } }).Code > 0);
            Assert.True(kd.VerifyMyPub(""));
            // GetRightDoc returns an empty table for an empty one and null for null.
            Assert.Empty(kd.GetRightDoc(new DataTable()).Rows);
            Assert.Null(kd.GetRightDoc(null));
            // Directory 0 with an empty second argument returns both of user 2's documents, a from
            // directory 6 and b from directory 5.
            Assert.Equal("a,b", Titles(kd.findDirTopKlowledge("0", "", "2", "10")));
            Assert.Equal("1", kd.countNew(null, null));
            Assert.Equal("a", Titles(kd.findNewByDir("", "3", null)));
            int total;
            // Directory 0 lists only the root directory 制度: neither its child 人事 nor any document.
            Assert.Equal("制度", Titles(kd.GetSubDirctoryAndMyDocument(2, 0, 10, 0, null, out total)));
        }
    }
}

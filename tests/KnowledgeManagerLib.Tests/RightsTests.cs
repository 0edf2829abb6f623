/*
 * Exercises the knowledge-rights classes and the document helpers against the database reached
 * through Host. Rows are granted, read and deleted through KnowledgeUserRight,
 * KnowledgeBrowseStat, KDocument and KDocumentUser, then counted with direct SQL. Some of these
 * methods report success as 100 and others as 1. Rights checks depend on the signed-in user, which
 * Host.SignIn switches partway through a test.
 */
using System;
using System.Data;
using Xunit;

namespace KnowledgeManagerLib.Tests
{
    public class RightsTests
    {
        /// <summary>
        /// Counts the rows of table that match the raw where text; callers pass "1=1" to count
        /// every row.
        /// </summary>
        static long Count(string table, string where)
        {
            return Convert.ToInt64(Host.Sql("SELECT COUNT(*) FROM " + table + " WHERE " + where).Rows[0][0]);
        }

        [Fact]
        public void GrantAndRevoke()
        {
            Host.Reset();
            string k = Host.AddDocument("A", 6, 1).ToString();
            KnowledgeUserRight right = new KnowledgeUserRight();
            // Add parses §-separated grants of key=value pairs joined by ±, so this call creates
            // two rows.
            right.Add(long.Parse(k), "Type=2±ID=20±Rights=1§Type=3±ID=7±Rights=3");
            // Lower-case add takes knowledge ID, Type, ID and Rights. Repeating it for the same
            // Type and ID replaces the Rights value: the total below is 4, not 5, and the row
            // holds Rights 2.
            right.add(k, "1", "3", "1");
            right.add(k, "1", "3", "2");
            // With an empty knowledge ID, the fifth argument names a directory (catalog 5 here)
            // and the sixth gives its right.
            right.add("", "1", "4", "2", "5", "2");
            Assert.Equal(4, Count("Knowledge_UserRight", "1=1"));
            Assert.Equal(1, Count("Knowledge_UserRight", "KnowledgeID=" + k + " AND ID=3 AND Rights=2"));
            // Removes the Type 3 grant for ID 7 on this document.
            right.delete(k, "7", "3");
            // A read is logged first so the next delete can be seen to clear that user's browse
            // statistics too.
            new KnowledgeBrowseStat().read(k, "3");
            Assert.Equal(100, right.delete(k, "3"));
            Assert.Equal(0, Count("Knowledge_BrowseStat", "1=1"));
            // delete2 removes the directory grant on catalog 5 for ID 4, leaving only the Type 2
            // grant.
            Assert.Equal(100, right.delete2("5", "4"));
            Assert.Equal(1, Count("Knowledge_UserRight", "1=1"));
            Host.Sql("INSERT INTO Knowledge_UserRight (CID, Type, ID, Rights) VALUES (8, 1, 2, 2)");
            // The one-argument delete removes rows by CID.
            Assert.Equal(100, right.delete("8"));
            Assert.Equal(0, Count("Knowledge_UserRight", "CID=8"));
        }

        [Fact]
        public void ListRights()
        {
            Host.Reset();
            long k1 = Host.AddDocument("A", 6, 1);
            long k2 = Host.AddDocument("B", 6, 2);
            long k3 = Host.AddDocument("C", 6, 1);
            KnowledgeUserRight right = new KnowledgeUserRight();
            right.add(k1.ToString(), "2", "10", "2");
            right.add(k3.ToString(), "3", "7", "2");
            right.add("", "0", "0", "1", "5", "2");
            right.add("", "1", "3", "1", "6", "2");
            // find returns 1 here both for a document key and for a directory key.
            Assert.Equal(1, right.find(k1.ToString(), "1"));
            Assert.Equal(1, right.find("6", "2"));
            // For the Type 2 grant, the UserName column holds a department name.
            Assert.Equal("研发部", right.query(k1.ToString()).Rows[0]["UserName"]);
            // Directory 6 has two grants and directory 5 has one.
            Assert.Equal(2, right.QueryCatalogRight("6").Rows.Count);
            Assert.Single(right.QueryCatalogRight("5").Rows);
            // Only k1 and k3 carry document grants, so the three IDs yield two rows.
            Assert.Equal(2, right.QueryEditRight(k1 + "," + k2 + "," + k3).Rows.Count);
        }

        [Fact]
        public void CheckRights()
        {
            Host.Reset();
            long k = Host.AddDocument("A", 6, 3);
            long id = Host.IdOf(k);
            KnowledgeUserRight right = new KnowledgeUserRight();
            // User 2 always passes IsDelRight, while user 3 passes only when the flag is true.
            Assert.True(right.IsDelRight(id, 2, false));
            Assert.False(right.IsDelRight(id, 3, false));
            Assert.True(right.IsDelRight(id, 3, true));
            Assert.True(right.IsPowerRight(2));
            Assert.False(right.IsPowerRight(3));
            Assert.Empty(right.DocumentRights(id).Rows);
            // Rights 3 for Type 1 ID 2 allows download but not IsKnowledgeRight; the Rights 2
            // grant on directory 6 below turns IsKnowledgeRight on.
            right.Add(k, "Type=1±ID=2±Rights=3");
            Assert.Single(right.DocumentRights(id).Rows);
            Assert.True(right.IsDownloadRight(id));
            Assert.False(right.IsKnowledgeRight(id));
            right.add("", "1", "2", "2", "6", "2");
            Assert.True(right.IsDirEditRights(6));
            Assert.False(right.IsDirEditRights(5));
            Assert.True(right.IsKnowledgeRight(id));
            // The document check still passes after switching to user 3.
            Host.SignIn(3, "wangwu");
            Assert.True(right.IsKnowledgeRight(id));
        }

        [Fact]
        public void RecordRead()
        {
            Host.Reset();
            string k = Host.AddDocument("A", 6, 2).ToString();
            KnowledgeBrowseStat stat = new KnowledgeBrowseStat();
            // read returns 100 each time. Repeat reads by one user raise ReadCount on a single
            // row, and every read raises the document's Reply, so three reads give 3.
            Assert.Equal(100, stat.read(k, "3"));
            Assert.Equal(100, stat.read(k, "3"));
            stat.read(k, "4");
            Assert.Equal(1, Count("Knowledge_BrowseStat", "KnowledgeID=" + k + " AND UserID=3 AND ReadCount=2"));
            Assert.Equal(3, Convert.ToInt64(Host.Sql("SELECT Reply FROM Knowledge_Document").Rows[0][0]));
        }

        [Fact]
        public void KDocumentRows()
        {
            Host.Reset();
            // getCode on an empty table produces the code that getMaxBusinessId later finds under
            // "文档:00000001".
            Host.AddDocument(new KnowledgeDocument().getCode(), 5, 2);
            Host.AddDocument("文档:00000009", 5, 2);
            Host.AddDocument("8", 5, 2);
            KDocument doc = new KDocument();
            // Returns 1 for a code that exists and 0 for one that doesn't.
            Assert.Equal(1, doc.getMaxBusinessId("文档:00000001"));
            Assert.Equal(0, doc.getMaxBusinessId("文档:00000003"));
            long next = doc.getMaxBusinessId() + 1;
            // add gives the new row a KnowledgeID equal to getMaxBusinessId() plus one.
            Assert.Equal(1, doc.add("9", "6", "T", "kw", "2", "c", "0"));
            DataRow row = Host.Sql("SELECT ID, KnowledgeID FROM Knowledge_Document WHERE KnowledgeCode='9'").Rows[0];
            Assert.Equal(next, Convert.ToInt64(row["KnowledgeID"]));
            long id = Convert.ToInt64(row["ID"]);
            // update's fifth argument is stored as UpdateUserID.
            Assert.Equal(1, doc.update("9", "6", "T2", "kw", "3", "c", "0", id));
            Assert.Equal(1, Count("Knowledge_Document", "Title='T2' AND UpdateUserID=3"));
            // Deleting by row ID leaves the three seeded documents.
            Assert.Equal(1, doc.delete(id));
            Assert.Equal(3, Count("Knowledge_Document", "1=1"));
        }

        [Fact]
        public void KDocumentUserRows()
        {
            Host.Reset();
            KDocumentUser user = new KDocumentUser();
            Assert.Equal(1, user.add("1", "3", "1", "0"));
            long id = Convert.ToInt64(Host.Sql("SELECT ID FROM Knowledge_DocumentUser").Rows[0][0]);
            // The second argument is stored as UserID and the fourth as ShareStep text.
            Assert.Equal(1, user.update("1", "4", "1", "2", id));
            Assert.Equal(1, Count("Knowledge_DocumentUser", "UserID=4 AND ShareStep='2'"));
            Assert.Equal(1, user.delete(id));
            Assert.Equal(0, Count("Knowledge_DocumentUser", "1=1"));
        }

        [Fact]
        public void RightsComeThroughDepartmentRoleAndAncestorDirectory()
        {
            Host.Reset();
            long k = Host.AddDocument("A", 6, 1);
            long id = Host.IdOf(k);
            KnowledgeUserRight right = new KnowledgeUserRight();
            Assert.False(right.IsDownloadRight(id));
            // A Type 2 grant with Rights 3 on ID 10 allows download for the first user but does
            // not satisfy IsKnowledgeRight.
            right.add(k.ToString(), "2", "10", "3");
            Assert.True(right.IsDownloadRight(id));
            Assert.False(right.IsKnowledgeRight(id));
            // This is a Type 3 grant for ID 7 with Rights 2 on directory 5. It makes directory 6
            // and its document pass for user 4, but not for the first user.
            right.add("", "3", "7", "2", "5", "2");
            Assert.False(right.IsDirEditRights(6));
            Host.SignIn(4, "zhaoliu");
            Assert.True(right.IsKnowledgeRight(id));
            Assert.True(right.IsDirEditRights(6));
            // User 3 gets neither the Type 2 grant nor the directory grant.
            Host.SignIn(3, "wangwu");
            Assert.False(right.IsDownloadRight(id));
            Assert.False(right.IsDirEditRights(6));
        }

        [Fact]
        public void JunkIdListsChangeNothing()
        {
            Host.Reset();
            KnowledgeUserRight right = new KnowledgeUserRight();
            Host.Sql("INSERT INTO Knowledge_UserRight (CID, Type, ID, Rights) VALUES (8, 1, 2, 2)");
            // Malformed or empty ID lists still return 100 but delete nothing, and find returns 0
            // for text that is not a plain ID, so the CID 8 row survives.
            Assert.Equal(100, right.delete("x,'8'-1"));
            Assert.Equal(100, right.delete(""));
            Assert.Equal(0, right.find("1 OR 1=1", "1"));
            Assert.Empty(right.QueryEditRight("x").Rows);
            Assert.Equal(1, Count("Knowledge_UserRight", "CID=8"));
            Host.Sql("INSERT INTO Wygl_Build_BuildClassDocument (ClassID, DocumentID) VALUES (1, 1)\n" +
                "INSERT INTO Wygl_Equip_EquipClassPermission (ClassID, PermissionID) VALUES (1, 2)");
            // These link-table deletes ignore a non-numeric or empty ID, so both seeded link rows
            // remain.
            new BuildDocumentClassRight().delete("x");
            new EquipPermissionClassRight().delete("", "1");
            Assert.Equal(1, Count("Wygl_Build_BuildClassDocument", "1=1"));
            Assert.Equal(1, Count("Wygl_Equip_EquipClassPermission", "1=1"));
        }
    }
}

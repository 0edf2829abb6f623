/*
 * Checks the four link types that tie classes to documents or to permissions, against data
 * reseeded by Host.Reset with user 2 signed in. Each test lists type-3 documents twice: once with
 * queryAll, which counts every one of them, and once with QueryDocument, which keeps only those
 * user 2 may see. It then adds links, some repeated or overlapping, reads them back per class with
 * QueryCatalogRight, and removes one row with delete, which reports success as 100. The equipment
 * permission test also builds a class tree to check how far a grant and a delete reach.
 */
using System;
using System.Data;
using Xunit;

namespace KnowledgeManagerLib.Tests
{
    public class ClassLinkTests
    {
        /// <summary>
        /// 类型 3 的文档 A（lisi 的）、B（wangwu 的，lisi 不可见）和类型 1 的 C，返回 "A,B,C" 的 ID
        /// </summary>
        static string Documents()
        {
            // Reset wipes every test table, so each test starts from the same links. All three
            // documents go into directory 5, and the last argument sets the type that the link
            // queries filter on.
            Host.Reset();
            return Host.IdOf(Host.AddDocument("A", 5, 2, "3")) + "," + Host.IdOf(Host.AddDocument("B", 5, 3, "3")) + ","
                + Host.IdOf(Host.AddDocument("C", 5, 2, "1"));
        }

        /// <summary>
        /// delete receives this value and is expected to remove exactly that row.
        /// </summary>
        static string FirstId(DataTable table)
        {
            return table.Rows[0]["ID"].ToString();
        }

        [Fact]
        public void BuildDocumentLinks()
        {
            string ids = Documents();
            BuildDocumentClassRight link = new BuildDocumentClassRight();
            // queryAll counts A and B. QueryDocument keeps only A, because B was created by user 3
            // and grants user 2 nothing. C has type 1 and appears in neither.
            Assert.Equal(2, link.queryAll(3).Rows.Count);
            Assert.Equal("A", link.QueryDocument("", 3).Rows[0]["Title"]);
            Assert.Single(link.QueryDocument("", 3).Rows);
            // All three IDs are passed twice, yet only two link rows are expected, and once the
            // first row is deleted the one left is B.
            link.add(100, ids, 3);
            link.add(100, ids, 3);
            Assert.Equal(2, link.QueryCatalogRight("100").Rows.Count);
            Assert.Equal(100, link.delete(FirstId(link.QueryCatalogRight("100"))));
            Assert.Equal("B", link.QueryCatalogRight("100").Rows[0]["Title"]);
        }

        [Fact]
        public void BuildPermissionLinks()
        {
            Documents();
            BuildPermissionClassRight link = new BuildPermissionClassRight();
            Assert.Equal(2, link.queryAll(3).Rows.Count);
            // The condition uses alias A for the document table and narrows the visible type-3
            // documents to the one titled A.
            Assert.Single(link.QueryDocument(" AND A.Title = 'A'", 3).Rows);
            // Kind 1 links IDs 2 and 3, then 3 again, then kind 2 links ID 10. Three rows are
            // expected, so the repeated 3 is not added twice, and the third row's PermissionName
            // is department 10's name from Host.Reset.
            link.add(100, "2,3", 1, 1);
            link.add(100, "3", 1, 1);
            link.add(100, "10", 2, 1);
            DataTable rights = link.QueryCatalogRight("100");
            Assert.Equal(3, rights.Rows.Count);
            Assert.Equal("研发部", rights.Rows[2]["PermissionName"]);
            Assert.Equal(100, link.delete(FirstId(rights)));
            Assert.Equal(2, link.QueryCatalogRight("100").Rows.Count);
        }

        [Fact]
        public void EquipDocumentLinks()
        {
            string ids = Documents();
            EquipDocumentClassRight link = new EquipDocumentClassRight();
            Assert.Equal(2, link.queryAll(3).Rows.Count);
            Assert.Single(link.QueryDocument("", 3).Rows);
            link.add(100, ids, 3);
            link.add(100, ids, 3);
            Assert.Equal(2, link.QueryCatalogRight("100").Rows.Count);
            Assert.Equal(100, link.delete(FirstId(link.QueryCatalogRight("100"))));
            Assert.Equal("B", link.QueryCatalogRight("100").Rows[0]["Title"]);
        }

        [Fact]
        public void EquipPermissionDeleteReachesSubClasses()
        {
            Documents();
            // Class 1 is a root with child 2 and grandchild 3; class 4 is a separate root.
            Host.Sql("INSERT INTO Wygl_Equip_EquipClass (ID, ParentID) VALUES (1, 0)\nINSERT INTO Wygl_Equip_EquipClass (ID, ParentID) VALUES (2, 1)\n" +
                "INSERT INTO Wygl_Equip_EquipClass (ID, ParentID) VALUES (3, 2)\nINSERT INTO Wygl_Equip_EquipClass (ID, ParentID) VALUES (4, 0)");
            EquipPermissionClassRight link = new EquipPermissionClassRight();
            Assert.Equal(2, link.queryAll(3).Rows.Count);
            Assert.Single(link.QueryDocument("", 3).Rows);
            // The grant on class 1 is expected to reach 2 and 3 as well: class 3 ends with two
            // rows, and class 2 has a row to delete although nothing was added to it directly.
            link.add(1, "2", 1, 1);
            link.add(4, "2", 1, 1);
            link.add(3, "3", 1, 1);
            Assert.Equal(2, link.QueryCatalogRight("3").Rows.Count);
            // Deleting at class 2 removes permission 2 there and in subclass 3, which keeps only
            // its own permission 3. Parent 1 and the unrelated root 4 keep theirs.
            Assert.Equal(100, link.delete(FirstId(link.QueryCatalogRight("2")), "2"));
            Assert.Single(link.QueryCatalogRight("1").Rows);
            Assert.Empty(link.QueryCatalogRight("2").Rows);
            Assert.Equal(3, Convert.ToInt64(link.QueryCatalogRight("3").Rows[0]["PermissionID"]));
            Assert.Single(link.QueryCatalogRight("3").Rows);
            Assert.Single(link.QueryCatalogRight("4").Rows);
        }
    }
}

/*
 * Exercises ProjectProduct and ProjectProductSales against the database reached through Host. Each
 * test calls Host.Reset, seeds rows with Host.Sql or the Add helper, calls the library, then
 * checks three things: the returned Code (1 for success), the rows read back, and the page totals.
 * Multi-record input strings put § between records and ± between fields, as the SaveSales,
 * SaveProgress and UpdateSystemFileInfo calls show. The exact counts asserted rely on each test
 * starting from its own Host.Reset.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using Xunit;

namespace KnowledgeManagerLib.Tests
{
    public class ProjectProductTests
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets these two objects
        /// fresh.
        /// </summary>
        readonly ProjectProduct product = new ProjectProduct();
        readonly ProjectProductSales sales = new ProjectProductSales();

        /// <summary>
        /// Inserts a product through a new ProjectProduct and returns its ID. The house ID, the
        /// name and InsertUserID 2 overwrite any same keys in more, so callers can add extra
        /// columns such as CityID or image file IDs. The test fails here unless the insert reports
        /// Code 1.
        /// </summary>
        static long Add(long houseId, string name, Hashtable more = null)
        {
            Hashtable ht = more ?? new Hashtable();
            ht["ProjectHouseID"] = houseId;
            ht["ProjectName"] = name;
            ht["InsertUserID"] = 2;
            long id;
            Assert.Equal(1, new ProjectProduct().Insert(ht, out id).Code);
            return id;
        }

        /// <summary>
        /// Reads the ID column of every row as long and sorts ascending, so a comparison checks
        /// which IDs came back and not their query order; tests that check order read the rows
        /// directly instead.
        /// </summary>
        static long[] Ids(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["ID"])).OrderBy(i => i).ToArray();
        }

        /// <summary>
        /// Returns the first column of the first row of the result; indexing throws if the query
        /// returns no rows.
        /// </summary>
        static object Cell(string sql)
        {
            return Host.Sql(sql).Rows[0][0];
        }

        [Fact]
        public void ProjectProductRecords()
        {
            Host.Reset();
            // Only house 100 gets company and house-info rows, so the joined name columns checked
            // below are filled for product a.
            Host.Sql("INSERT INTO CRM_Area2Company (StandardNameID, CompanyID, ProjectManagerID, InfoManagerID) VALUES (100, 20, 3, 4)\n" +
                "INSERT INTO CRM_HouseInfo (ID, ResID, DepartmentID) VALUES (100, 9, 10)");
            // IDs must grow in insert order, which the sorted-ID comparisons later in the class
            // rely on.
            long a = Add(100, "A", new Hashtable { { "CityID", 21 }, { "CityName", "上海" } }), b = Add(200, "B"), c = Add(300, "C");
            Assert.True(a > 0 && b > a && c > b);
            Assert.Equal(1, product.Update(new Hashtable { { "ProjectName", "A2" }, { "UpdateUserID", 3 } }, a).Code);
            Assert.Equal("A2", product.Get(a).Rows[0]["ProjectName"]);
            // Filter text is appended with a leading " and", using alias a for the product table;
            // a belongs to house 100, so only b and c match.
            Assert.Equal(new[] { b, c }, Ids(product.GetByQuery(10, 0, " and a.ProjectHouseID > 100", null)));
            int total;
            DataRow row = product.GetByQuery(10, 0, " and a.ID = " + a, null, out total).Rows[0];
            Assert.Equal(1, total);
            // UpdateUserName and ProjectManagerName are equal because UpdateUserID and
            // ProjectManagerID are both 3; OpUserID 4 is the InfoManagerID, and ResID 9 is copied
            // straight from CRM_HouseInfo.
            Assert.Equal("lisi,wangwu,4,wangwu,市场部,9,研发部",
                string.Join(",", new[] { "UserName", "UpdateUserName", "OpUserID", "ProjectManagerName", "CompanyName", "ResID", "DepartmentName" }.Select(n => row[n])));
            Assert.Equal(3, product.GetByQueryCount(""));
            // Maps a comma-separated product ID list to their house IDs: a is house 100 and c is
            // house 300.
            Assert.Equal("100,300", product.GetProjectHouseIDStr(a + "," + c));
            Assert.Equal("上海", product.GetCity(100).Rows[0]["CityName"]);
            // The sales and progress rows added here let the final count show that deleting a
            // product also removes its rows in both child tables.
            product.SaveSales(a, "一期");
            product.SaveProgress(a, "2020-03-01±开盘");
            Assert.Equal(1, product.Delete(a).Code);
            // Delete accepts a single ID or a comma-separated list.
            Assert.Equal(1, product.Delete(b + "," + c).Code);
            Assert.Equal(0, product.GetByQueryCount(""));
            Assert.Equal(0, Convert.ToInt64(Cell("SELECT (SELECT COUNT(*) FROM Knowledge_ProjectProductSales) + (SELECT COUNT(*) FROM Knowledge_ProjectProductProgress)")));
        }

        [Fact]
        public void SalesAndProgress()
        {
            Host.Reset();
            long id = Add(100, "A");
            // This record has fourteen ±-separated fields. Field 1 becomes BlockInProject, field 8
            // AvgPrice, field 12 Progress, and fields 13 and 14 OpenDate and DeliveryDate; those
            // two dates read back as strings.
            Assert.Equal(1, product.SaveSales(id, "一期±A组±1栋±住宅±普通±三房±10000±12000±在售±3.5±精装±主体±2020-01-01±2021-06-30").Code);
            // Two date±content progress records; unlike the sales dates, ProgressDate reads back
            // as a DateTime.
            Assert.Equal(1, product.SaveProgress(id, "2020-03-01±开盘§2020-04-01±加推").Code);
            DataRow sale = sales.GetByQuery(10, 0, " and a.ProjectProductID = " + id, null).Rows[0];
            Assert.Equal(new object[] { "一期", 12000m, "主体", "2020-01-01", "2021-06-30" },
                new[] { "BlockInProject", "AvgPrice", "Progress", "OpenDate", "DeliveryDate" }.Select(n => sale[n]));
            // Ordering by a.ProgressDate puts 2020-03-01 first, so row 1 is the April entry.
            DataTable progress = product.GetProgressByQuery(10, 0, " and a.ProjectProductID = " + id, "a.ProgressDate");
            Assert.Equal(new[] { "开盘", "加推" }, progress.Rows.Cast<DataRow>().Select(r => r["Content"]));
            Assert.Equal(new DateTime(2020, 4, 1), progress.Rows[1]["ProgressDate"]);
        }

        [Fact]
        public void PicturesAndFiles()
        {
            Host.Reset();
            Host.Sql("INSERT INTO System_File (FileID, FileName, URL, OrderNo) VALUES (300, 'a.jpg', '/f/a.jpg', 2)\n" +
                "INSERT INTO System_File (FileID, FileName, URL, OrderNo) VALUES (300, 'b.jpg', '/f/b.jpg', 1)\n" +
                "INSERT INTO System_File (FileID, FileName, URL, OrderNo) VALUES (301, 'c.jpg', '/f/c.jpg', 1)");
            // These are the two file rows sharing FileID 300, highest OrderNo first: ids[0] is
            // a.jpg (OrderNo 2) and ids[1] is b.jpg.
            DataRowCollection ids = Host.Sql("SELECT ID FROM System_File WHERE FileID = 300 ORDER BY OrderNo DESC").Rows;
            long id = Add(100, "A", new Hashtable { { "LayoutChartImageFileID", 300 }, { "ProjectImageFileID", 301 } });
            DataTable images = product.GetProjectImageList(id);
            // Files from the layout-chart group come back with imgType 1 and the project image
            // with 11, and both files of group 300 are listed; the result is sorted because the
            // method's row order is not asserted.
            Assert.Equal(new[] { "1:/f/a.jpg", "1:/f/b.jpg", "11:/f/c.jpg" },
                images.Rows.Cast<DataRow>().Select(r => r["imgType"] + ":" + r["imgUrl"]).OrderBy(s => s));
            // Each record is file row ID±new name±new OrderNo. The group then lists 封面 (OrderNo 0)
            // before 侧面 (OrderNo 5).
            Assert.Equal(1, product.UpdateSystemFileInfo(ids[0][0] + "±封面±0§" + ids[1][0] + "±侧面±5").Code);
            int total;
            DataTable files = product.GetSystemFileInfo(10, 0, "300", out total);
            Assert.Equal(2, total);
            Assert.Equal(new[] { "封面", "侧面" }, files.Rows.Cast<DataRow>().Select(r => r["FileName"]));
        }

        [Fact]
        public void MapPointAndOpUsers()
        {
            Host.Reset();
            // Houses 100 and 200 share info manager 4; house 300 has manager 0, for which
            // GetOpUserId returns no rows.
            Host.Sql("INSERT INTO CRM_Area2Company (StandardNameID, InfoManagerID) VALUES (100, 4)\n" +
                "INSERT INTO CRM_Area2Company (StandardNameID, InfoManagerID) VALUES (200, 4)\n" +
                "INSERT INTO CRM_Area2Company (StandardNameID, InfoManagerID) VALUES (300, 0)");
            Add(100, "A");
            // The map point is set and read by house ID string, not by product ID.
            Assert.Equal(1, product.KngProjectProductSetLatLng("31.2,121.5", "100").Code);
            Assert.Equal("31.2,121.5", product.GetKngProjectProductInfo("100").Rows[0]["Baidu_LatLng"]);
            Assert.Equal(new long[] { 4 }, product.GetOpUserId(100).Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["UserId"])));
            Assert.Empty(product.GetOpUserId(300).Rows);
            Assert.Equal(new long[] { 100, 200 }, product.GetOpProjectHouseId(4).Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["ProjectHouseId"])).OrderBy(v => v));
        }

        [Fact]
        public void ProjectProductSalesRows()
        {
            Host.Reset();
            long p = Add(100, "A"), a, b, c;
            sales.Insert(new Hashtable { { "ProjectProductID", p }, { "BlockInProject", "一期" }, { "OpenDate", "2020-01-01" } }, out a);
            sales.Insert(new Hashtable { { "ProjectProductID", p }, { "BlockInProject", "二期" } }, out b);
            sales.Insert(new Hashtable { { "ProjectProductID", p }, { "BlockInProject", "三期" } }, out c);
            Assert.True(a > 0 && b > a && c > b);
            // Update writes only the keys it is given, and MinPrice reads back as decimal 9000.
            Assert.Equal(1, sales.Update(new Hashtable { { "SaleStatus", "售罄" }, { "MinPrice", 9000 } }, a).Code);
            Assert.Equal(9000m, sales.Get(a).Rows[0]["MinPrice"]);
            string mine = " and a.ProjectProductID = " + p;
            int total;
            // Here alias a is the sales table, and only row a was set to 售罄.
            Assert.Equal(new[] { a }, Ids(sales.GetByQuery(10, 0, mine + " and a.SaleStatus = N'售罄'", null, out total)));
            Assert.Equal(1, total);
            // With no order argument rows come newest first, so a, inserted first and the only row
            // with an OpenDate, is row 2.
            Assert.Equal("2020-01-01", sales.GetByQuery(10, 0, mine, null).Rows[2]["OpenDate"]);
            Assert.Equal(3, sales.GetByQueryCount(mine));
            Assert.Equal(1, sales.Delete(a).Code);
            Assert.Equal(1, sales.Delete(b + "," + c).Code);
            Assert.Equal(0, sales.GetByQueryCount(mine));
        }

        [Fact]
        public void PagesStartAtZeroAndTotalsCountEachProductOnce()
        {
            Host.Reset();
            long a = Add(100, "A"), b = Add(200, "B"), c = Add(300, "C");
            // Product a gets two sales rows, b gets one and c gets none; the totals below must
            // still count three products, not one per sales row.
            product.SaveSales(a, "一期±±±±±±±±在售§二期±±±±±±±±在售");
            product.SaveSales(b, "一期±±±±±±±±在售");
            int total;
            // Page indexes start at 0: with a page size of 2, page 0 holds two products and page 1
            // the third.
            long[] first = Ids(product.GetByQuery(2, 0, "", null, out total));
            Assert.Equal(3, total);
            long[] second = Ids(product.GetByQuery(2, 1, "", null, out total));
            Assert.Equal(3, total);
            Assert.Equal(new[] { a, b, c }, first.Concat(second).OrderBy(i => i));
            Assert.Equal(2, first.Length);
            // Alias b is the joined sales table. Product a matches on both of its rows yet appears
            // once, and c, which has no sales, drops out.
            Assert.Equal(new[] { a, b }, Ids(product.GetByQuery(10, 0, " and b.SaleStatus = N'在售'", null, out total)));
            Assert.Equal(2, total);
            // The default order is ID descending, so a first page of two holds c and then b.
            Assert.Equal(new[] { c, b }, product.GetByQuery(2, 0, "", null).Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["ID"])));
            // Ordered by a.ID, the rows are a's two sales rows and then b's one. Page 1 of size 2
            // therefore holds only b's row, and total counts all three sales rows.
            DataTable page = sales.GetByQuery(2, 1, " and a.ProjectProductID <> " + c, "a.ID", out total);
            Assert.Equal(new[] { b }, page.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["ProjectProductID"])));
            Assert.Equal(3, total);
        }

        [Fact]
        public void SaveSalesReplacesRowsAndEmptyFieldsAreNull()
        {
            Host.Reset();
            // An empty CityName is stored as NULL.
            long id = Add(100, "A", new Hashtable { { "CityName", "" } });
            product.SaveSales(id, "一期±A组§二期±B组");
            Assert.Equal(2, sales.GetByQueryCount(""));
            // Saving again replaces the product's earlier sales rows instead of adding to them,
            // and each empty field between ± becomes NULL.
            product.SaveSales(id, "三期±±±±±±±12000");
            DataRow row = sales.GetByQuery(10, 0, "", null).Rows[0];
            Assert.Equal(1, sales.GetByQueryCount(""));
            Assert.Equal("三期", row["BlockInProject"]);
            Assert.Equal(12000m, row["AvgPrice"]);
            Assert.All(new[] { "GroupInProject", "MinPrice", "OpenDate", "DeliveryDate" }, n => Assert.IsType<DBNull>(row[n]));
            Assert.IsType<DBNull>(product.Get(id).Rows[0]["CityName"]);
            // A whitespace-only ProjectName is also stored as NULL.
            product.Update(new Hashtable { { "ProjectName", " " } }, id);
            Assert.IsType<DBNull>(product.Get(id).Rows[0]["ProjectName"]);
        }
    }
}

/*
 * Checks that the ToDataTable extension turns a list of objects into a DataTable with one column
 * per property, in declaration order, and one row per item.
 */
using System.Collections.Generic;
using BriviTec;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelraNia.Tests
{
    public class ListExtensionsTests
    {
        class Item
        {
            public string Name { get; set; }
            public int? Count { get; set; }
        }

        [Fact]
        public void ToDataTableGivesAColumnForEachPropertyAndARowForEachItem()
        {
            var table = new List<Item> { new Item { Name = "a", Count = 1 }, new Item { Name = "b" } }.ToDataTable();

            Assert.Equal(new[] { "Name", "Count" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName });
            // A nullable int property is expected to give a plain int column, so the nullable
            // wrapper is not kept as the column type.
            Assert.Equal(typeof(int), table.Columns["Count"].DataType);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("b", table.Rows[1]["Name"]);
            Assert.Equal(1, table.Rows[0]["Count"]);
        }
    }
}

/*
 * Checks four parts of the data library with xUnit facts: how the query builder merges filter and
 * sort elements into an existing SQL text and returns its parameters, how procedure parameter
 * types map to DbType, keyed lookup in a property collection, and access right flags. Each fact
 * builds its own objects, so the facts share no state.
 */
using System;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.DbModel;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Docs;
using Evvilix.Sys.Lib.Xml;
using Xunit;

namespace SysLib.Tests
{
    public class DataTests
    {
        [Fact]
        public void QueryBuilderAddsFiltersAsParametersAndColumnAliases()
        {
            // The select list aliases c.Name as CustName, so a filter on CustName must come out as
            // c.Name, and the alias itself is written in brackets.
            var builder = new QueryBuilder("SELECT c.Name AS CustName, c.No FROM Customer c WHERE c.Active = 1 ORDER BY c.No");
            // The returned list alternates parameter names and values. The null filter becomes "IS
            // NULL" and has no parameter. The first condition in a group drops its Or predicate,
            // and OrElse gives OR.
            var parameters = builder.AddConditions(new FilterElements(
                new FilterCondition("CustName", "O'Neil"),
                new FilterElements(FilterPredicates.And,
                    new FilterCondition(FilterPredicates.Or, "No", ">", 10),
                    new FilterCondition(FilterPredicates.OrElse, "Deleted", null)),
                new SortCondition("CustName", "DESC")));

            // The new conditions are ANDed in parentheses after the existing WHERE condition, and
            // the sort is appended to the existing ORDER BY after a comma.
            Assert.Equal("SELECT c.Name AS [CustName], c.No\nFROM Customer c\nWHERE c.Active = 1 AND (c.Name = @P0 AND (c.No > @P2 OR Deleted IS NULL))\nORDER BY c.No,c.Name DESC",
                builder.ToString());
            // The quote in O'Neil never reaches the SQL text; it travels only as the value of @P0.
            Assert.Equal(new object[] { "@P0", "O'Neil", "@P2", 10 }, parameters.ToArray());
        }

        [Fact]
        public void QueryBuilderJoinsNoPredicateAfterAFirstGroupWithoutConditions()
        {
            // There is no WHERE clause here, so the builder has to create one.
            var builder = new QueryBuilder("SELECT c.No FROM Customer c");
            // The first group holds only a sort and adds no condition, so the next condition's Or
            // predicate has nothing to join and is dropped, as the expected "WHERE (c.No > @P0)"
            // shows.
            builder.AddConditions(new FilterElements(new FilterElements(new SortCondition("No", "DESC")),
                new FilterCondition(FilterPredicates.Or, "No", ">", 10)));
            Assert.Equal("SELECT c.No\nFROM Customer c\nWHERE (c.No > @P0)\nORDER BY c.No DESC", builder.ToString());
        }

        [Fact]
        public void ProcedureParametersOfTypeTextOrUnknownGoAsStrings()
        {
            // Both Text and Unknown must map to DbType.String.
            Assert.Equal(System.Data.DbType.String, new ProcedureParam("@t", DatabaseType.Text).GetDbType(DatabaseProvider.SqlServer));
            Assert.Equal(System.Data.DbType.String, new ProcedureParam("@u", DatabaseType.Unknown).GetDbType(DatabaseProvider.SqlServer));
        }

        [Fact]
        public void SmartCollectionFindsItemsByKeyIgnoringCaseAfterRemoves()
        {
            var props = new PropertyCollection();
            for (var i = 0; i < 15; i++)
                props.Add(new Property("p" + i, i));

            // "P7" finds "p7" because keys are matched without regard to case.
            Assert.Equal(7, ((Property)props["P7"]).Value);
            props.Remove(props["p3"]);
            props.RemoveAt(0);
            // 15 items less p3 and p0 (index 0) leaves 13.
            Assert.Equal(13, props.Count);
            Assert.False(props.ContainsKey("p3"));
            Assert.Equal(12, ((Property)props["p12"]).Value);
            // A missing key returns null rather than throwing.
            Assert.Null(props["p0"]);
            // "P12" differs from "p12" only in case, so it counts as a duplicate and Add throws.
            Assert.ThrowsAny<Exception>(() => props.Add(new Property("P12", 0)));
        }

        [Fact]
        public void ReadAndWriteRightsDoNotHoldCreate()
        {
            // Combining Read and Write must not set the Create bit.
            Assert.False((AccessRightType.Read | AccessRightType.Write).HasFlag(AccessRightType.Create));
        }
    }
}

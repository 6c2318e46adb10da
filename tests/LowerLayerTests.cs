/*
 * Tests the generic data layer: WhereClause comparison operators, values sent as parameters,
 * failing inserts and the hash helper.
 */
using SoldeVex.PriveBex.Data.Access;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace SoldeVex.PriveBex.Business.Core.Tests
{
    public class LowerLayerTests
    {
        [Fact]
        public void RangeOperatorsSelectTheRowsValidToday()
        {
            Fixture.Sql("DELETE FROM PCUSTROLE WHERE RoleId LIKE 'RANGE%'");
            // Relative to today, RANGE1 runs from yesterday to tomorrow, RANGE2 ended yesterday
            // and RANGE3 starts tomorrow.
            Fixture.Sql("INSERT INTO PCUSTROLE VALUES ('RANGE1', 'valid', @p0, @p1), ('RANGE2', 'ended', @p2, @p3), ('RANGE3', 'later', @p4, @p5)",
                Fixture.Day(-1), Fixture.Day(1), Fixture.Day(-9), Fixture.Day(-1), Fixture.Day(1), Fixture.Day(9));
            // Only RANGE1 passes, which fixes how the operators read. GreaterThanEqual on
            // StartDate keeps StartDate on or before today. LessThanEqual on EndDate keeps EndDate
            // on or after today.
            List<WhereClause> where = new List<WhereClause>();
            where.Add(new WhereClause() { FieldName = "StartDate", Operator = WhereClauseOperator.GreaterThanEqual, TargetValue = Fixture.Day(0) });
            where.Add(new WhereClause() { FieldName = "EndDate", Operator = WhereClauseOperator.LessThanEqual, TargetValue = Fixture.Day(0) });
            where.Add(new WhereClause() { FieldName = "RoleId", Operator = WhereClauseOperator.NotEqual, TargetValue = "OTHER" });

            // Non-RANGE rows are dropped afterwards, so other PCUSTROLE data cannot change the
            // result.
            var rows = DatabaseFactory.Create().GetData("PCUSTROLE", where).Where(r => r["RoleId"].ToString().StartsWith("RANGE"));

            Assert.Equal(new[] { "RANGE1" }, rows.Select(r => r["RoleId"].ToString()));
        }

        [Fact]
        public void ValuesTravelAsParametersAndFailuresThrow()
        {
            IDatabase db = DatabaseFactory.Create();
            // The quote and semicolons must survive the round trip as one plain value.
            string name = "O'Brien; DROP TABLE SUSER; --";
            Fixture.Sql("DELETE FROM PCMEPGENPARAM WHERE Parameter = @p0", name);
            db.InsertData("PCMEPGENPARAM", new List<SolreraDataField>() { new SolreraDataField() { FieldName = "Parameter", DataValue = name }, new SolreraDataField() { FieldName = "Value1", DataValue = null } });
            List<WhereClause> where = new List<WhereClause>() { new WhereClause() { FieldName = "Parameter", TargetValue = name } };

            var row = db.GetData("PCMEPGENPARAM", where).Single();

            // The lower-case key still finds the column, so row keys match regardless of case. The
            // null read back as DBNull.Value.
            Assert.Equal(name, row["parameter"]);
            Assert.Equal(DBNull.Value, row["Value1"]);
            Assert.ThrowsAny<Exception>(() => db.InsertData("PCMEPGENPARAM", new List<SolreraDataField>() { new SolreraDataField() { FieldName = "NoSuchColumn", DataValue = "x" } }));
        }

        [Fact]
        public void HashIsTheHexMD5OfTheText()
        {
            // Pins the lower-case hex form of the digest.
            Assert.Equal("5f933566e6a228758725650790720349", SecurityFactory.Instance.Hash("password"));
        }
    }
}

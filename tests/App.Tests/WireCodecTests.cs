/*
 * Checks that BinarySerializer carries values unchanged through a serialize and deserialize pair:
 * a DataSet with its row states and original versions, a SocketRequest with mixed arguments, and a
 * RemoteError.
 */
using System.Data;
using lordetra.Data.Searializer;
using lordetra.Data.SocketData;
using Xunit;

namespace App.Tests
{
    public class WireCodecTests
    {
        private static object roundTrip(object o)
        {
            int start = 0;
            // deserialize reads from the position passed by ref, which here is the start of the
            // buffer.
            return BinarySerializer.deserialize(BinarySerializer.serialize(o), ref start);
        }

        [Fact]
        public void DataSetKeepsRowStatesAndValuesAcrossTheWire()
        {
            DataSet ds = new DataSet();
            DataTable t = ds.Tables.Add("Bill");
            t.Columns.Add("Id", typeof(int));
            t.Columns.Add("ProductName", typeof(string));
            t.Columns.Add("Price", typeof(decimal));
            t.Columns.Add("Barcode", typeof(long));
            t.Rows.Add(1, "Çay", 5.5m, 8690000000001L);
            t.Rows.Add(2, "Kahve", 20m, 8690000000002L);
            t.Rows.Add(3, "Su", 3m, 8690000000003L);
            // AcceptChanges marks the three rows Unchanged, so the edits below leave one row in
            // each state: Modified, Unchanged, Deleted and Added.
            ds.AcceptChanges();
            t.Rows[0]["Price"] = 6.25m;
            t.Rows[2].Delete();
            t.Rows.Add(4, "Ayran", 12m, 8690000000004L);

            DataTable back = ((DataSet)roundTrip(ds)).Tables["Bill"];

            // The count includes the deleted row, because a deleted DataRow stays in the table
            // until changes are accepted.
            Assert.Equal(4, back.Rows.Count);
            Assert.Equal(DataRowState.Modified, back.Rows[0].RowState);
            Assert.Equal(6.25m, back.Rows[0]["Price"]);
            // The original price 5.5 must come back alongside the current 6.25.
            Assert.Equal(5.5m, back.Rows[0]["Price", DataRowVersion.Original]);
            Assert.Equal(DataRowState.Unchanged, back.Rows[1].RowState);
            Assert.Equal(8690000000002L, back.Rows[1]["Barcode"]);
            Assert.Equal(DataRowState.Deleted, back.Rows[2].RowState);
            // A deleted row keeps only its Original version, so its name can be read only through
            // DataRowVersion.Original.
            Assert.Equal("Su", back.Rows[2]["ProductName", DataRowVersion.Original]);
            Assert.Equal(DataRowState.Added, back.Rows[3].RowState);
            Assert.Equal("Ayran", back.Rows[3]["ProductName"]);
        }

        [Fact]
        public void SocketRequestAndRemoteErrorCrossTheWire()
        {
            SocketRequest req = new SocketRequest();
            req.MethodName = "getSqlValue";
            req.Arguments = new object[] { "select 1", 42, "x" };

            SocketRequest back = (SocketRequest)roundTrip(req);

            Assert.Equal("getSqlValue", back.MethodName);
            // Equality here is per element on boxed values, so 42 must come back as an int and not
            // as another numeric type.
            Assert.Equal(new object[] { "select 1", 42, "x" }, back.Arguments);
            // An error thrown on the server comes back the same way.
            Assert.Equal("boom", ((RemoteError)roundTrip(new RemoteError("boom"))).Message);
        }
    }
}

/*
 * Tests each public FileTransferDataAccess call against the live MariaDB database named by the
 * "solvelin2" connection string. xUnit builds a new instance for every test, so each test gets its
 * own supplier GUID, folder GUID and reference, and lookups by them match only rows that test
 * seeded. Seed rows are written straight to the tables through Insert, on a connection of their
 * own. The calls under test are then checked through the first table of the DataSet they return.
 */
using System;
using System.Configuration;
using System.Data;
using MySqlConnector;
using Xunit;

namespace FileTransfer.DataAccess.Tests
{
    /// <summary>
    /// Runs each public call on the MariaDB database of the shipped "solvelin2" connection string, on
    /// rows that each test inserts under fresh GUIDs.
    /// </summary>
    public class FileTransferDataAccessTests
    {
        /// <summary>
        /// The "solvelin2" key must exist in the configuration file, or the field initialiser
        /// throws and no test in the class runs.
        /// </summary>
        private readonly FileTransferDataAccess dataAccess = new FileTransferDataAccess("solvelin2");
        private readonly Guid supplier = Guid.NewGuid();
        private readonly Guid folder = Guid.NewGuid();
        /// <summary>
        /// "REF-" plus the first 12 hex digits of a new GUID gives a 16-character reference that no
        /// earlier run has used.
        /// </summary>
        private readonly string reference = "REF-" + Guid.NewGuid().ToString("N").Substring(0, 12);

        /// <summary>
        /// Appending SELECT LAST_INSERT_ID() makes ExecuteScalar return the auto-increment ID of
        /// the row just inserted. The values bind in order to the ? placeholders in the SQL.
        /// </summary>
        private static long Insert(string sql, params object[] values)
        {
            using (MySqlConnection connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["solvelin2"].ConnectionString))
            using (MySqlCommand command = new MySqlCommand(sql + "; SELECT LAST_INSERT_ID()", connection))
            {
                connection.Open();
                foreach (object value in values)
                    command.Parameters.Add(new MySqlParameter { Value = value });
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Assert.Single fails the test unless the first table holds exactly one row, so every
        /// caller also asserts that the query matched nothing else.
        /// </summary>
        private static DataRow SingleRow(DataSet dataSet)
        {
            return (DataRow)Assert.Single(dataSet.Tables[0].Rows);
        }

        private long InsertDocument(string name)
        {
            // The document gets this test's folder and bytState 1, so a file-list query for an
            // order or quote in the same folder finds it.
            return Insert("INSERT INTO tblRFXDoc (guidDocFolder, guidUser, strName, bytState) VALUES (?, ?, ?, 1)", folder, Guid.NewGuid(), name);
        }

        [Fact]
        public void NullKeyOpensSolvelin2()
        {
            // A random user yields an empty table rather than an exception, which shows that a
            // null key still reaches a working database.
            Assert.Empty(new FileTransferDataAccess(null).GetUserData(Guid.NewGuid()).Tables[0].Rows);
        }

        [Fact]
        public void GetRequestByReferenceReturnsTheSuppliersRequest()
        {
            long id = Insert("INSERT INTO tblRFXConcurso (guidEntityIDFK, strReference, guidDocFolder) VALUES (?, ?, ?)", supplier, reference, folder);
            DataRow row = SingleRow(dataAccess.GetRequestByReference(reference, supplier));
            Assert.Equal(id, row["numRequestID"]);
            Assert.Equal(folder, row["guidDocFolder"]);
        }

        [Fact]
        public void GetPurchaseOrderDataReturnsTheOrderByClientId()
        {
            // The client order number 4711 is passed to GetPurchaseOrderData again, together with
            // the supplier, to find the order.
            long id = Insert("INSERT INTO tblRFXEncomenda (guidEntityIDFK, numClientEncID, strReference) VALUES (?, 4711, ?)", supplier, reference);
            DataRow row = SingleRow(dataAccess.GetPurchaseOrderData(supplier, 4711));
            Assert.Equal(id, row["numPurchaseOrderID"]);
            Assert.Equal(reference, row["strReference"]);
        }

        [Fact]
        public void GetQuoteDataReturnsTheQuote()
        {
            long id = Insert("INSERT INTO tblRFXProposta (guidEntityIDFK, strReference) VALUES (?, ?)", supplier, reference);
            Assert.Equal(reference, SingleRow(dataAccess.GetQuoteData(id))["strReference"]);
        }

        [Fact]
        public void GetPurchaseOrderFileListDataReturnsTheDocumentsInTheOrdersFolder()
        {
            // The order and the document share the folder GUID, and the test expects the order's
            // file list to reach the document through it.
            Insert("INSERT INTO tblRFXEncomenda (guidEntityIDFK, numClientEncID, strReference, guidDocFolder) VALUES (?, 1, ?, ?)", supplier, reference, folder);
            long id = InsertDocument("order.pdf");
            Assert.Equal(id, SingleRow(dataAccess.GetPurchaseOrderFileListData(supplier, reference))["numDocID"]);
        }

        [Fact]
        public void GetQuoteFileListDataReturnsTheDocumentsInTheQuotesFolder()
        {
            long quoteId = Insert("INSERT INTO tblRFXProposta (guidEntityIDFK, strReference, guidDocFolder) VALUES (?, ?, ?)", supplier, reference, folder);
            long id = InsertDocument("quote.pdf");
            Assert.Equal(id, SingleRow(dataAccess.GetQuoteFileListData(quoteId))["numDocID"]);
        }

        [Fact]
        public void UploadRegistersThenFinishesTheAttachment()
        {
            Guid user = Guid.NewGuid();
            // A new attachment must come back as one row that carries its numDocID, and it starts
            // in bytState 0 until FinishUpload runs.
            long id = Convert.ToInt64(SingleRow(dataAccess.InsertAttachment(folder, user, "/tmp/a.pdf", "tmp/a.pdf", "a.pdf", "abc123",
                "sig", "ts", "Title", 2, 1024, "key", "utc", "cert", 0))["numDocID"]);
            // The state column comes back as an sbyte, so the expected value is cast to match
            // Assert.Equal's type check.
            Assert.Equal((sbyte)0, SingleRow(dataAccess.GetFileData(id))["bytState"]);

            // The checksum goes in as a char[], which Database.CreateCommand turns into a string
            // before it binds the parameter.
            dataAccess.FinishUpload(id, "files/a.pdf", "/srv/files/a.pdf", "abc123".ToCharArray());

            // After the finish, the row must keep the user, name and size from the insert and hold
            // the new paths, the checksum and bytState 1.
            DataRow row = SingleRow(dataAccess.GetFileData(id));
            Assert.Equal(user, row["guidUser"]);
            Assert.Equal("a.pdf", row["strName"]);
            Assert.Equal(1024L, row["numSize"]);
            Assert.Equal("files/a.pdf", row["strVirtualPath"]);
            Assert.Equal("/srv/files/a.pdf", row["strPhysicalPath"]);
            Assert.Equal("abc123", row["strChecksum"]);
            Assert.Equal((sbyte)1, row["bytState"]);
        }

        [Fact]
        public void GetInterfaceParamsByAuthorizationIdReturnsTheSettingsRows()
        {
            Guid authorization = Guid.NewGuid();
            // Two settings rows are inserted under the same authorization GUID, so the call must
            // return both.
            Insert("INSERT INTO tblAPIEntitiesInterface VALUES (?, ?, 'url', 'http://localhost/'), (?, ?, 'format', 'xml')", authorization, supplier, authorization, supplier);
            Assert.Equal(2, dataAccess.GetInterfaceParamsByAuthorizationId(authorization).Tables[0].Rows.Count);
        }

        [Fact]
        public void GetUserDataReturnsTheUser()
        {
            Guid user = Guid.NewGuid();
            Insert("INSERT INTO tblCRMUsers (guidUserID, guidEntityIDFK, strName) VALUES (?, ?, 'Ana')", user, supplier);
            Assert.Equal("Ana", SingleRow(dataAccess.GetUserData(user))["strName"]);
        }

        [Fact]
        public void VerifyObjectAccessPermissionGrantsOnlyTheHoldersObjectOfThatType()
        {
            Insert("INSERT INTO tblRFXConcurso (guidEntityIDFK, strReference) VALUES (?, ?)", supplier, reference);
            Insert("INSERT INTO tblRFXEncomenda (guidEntityIDFK, numClientEncID, strReference) VALUES (?, 1, ?)", supplier, reference);
            Insert("INSERT INTO tblRFXProposta (guidEntityIDFK, strReference) VALUES (?, ?)", supplier, reference);
            // Types 1 to 3 are checked against the three objects inserted above under one
            // reference. The owning supplier must get bitHasAccess 1 and a random GUID must get 0.
            for (int type = 1; type <= 3; type++)
            {
                Assert.Equal(1, Convert.ToInt32(SingleRow(dataAccess.VerifyObjectAccessPermission(supplier, type, reference))["bitHasAccess"]));
                Assert.Equal(0, Convert.ToInt32(SingleRow(dataAccess.VerifyObjectAccessPermission(Guid.NewGuid(), type, reference))["bitHasAccess"]));
            }
        }

        [Fact]
        public void CheckPermitionReturnsRowsOnlyForAHeldRole()
        {
            // The user is passed as a string. Role 7 is granted to it, so asking about role 8 must
            // return no rows.
            string user = Guid.NewGuid().ToString();
            Insert("INSERT INTO tblGSRAuthorizations VALUES (7, ?)", user);
            Assert.Single(dataAccess.CheckPermition(7, user).Tables[0].Rows);
            Assert.Empty(dataAccess.CheckPermition(8, user).Tables[0].Rows);
        }

        [Fact]
        public void GetRequestDigitalCertificateReturnsTheRequestsCertificate()
        {
            long requestId = Insert("INSERT INTO tblRFXConcurso (guidEntityIDFK, strReference) VALUES (?, ?)", supplier, reference);
            Insert("INSERT INTO tblRFXrequestDigitalCertificatesLnk VALUES (?, '01AB')", requestId);
            Assert.Equal("01AB", SingleRow(dataAccess.GetRequestDigitalCertificate(requestId))["strCertificateSerial"]);
        }

        [Fact]
        public void UnknownKeysAndOtherSuppliersGetEmptyTables()
        {
            Insert("INSERT INTO tblRFXConcurso (guidEntityIDFK, strReference) VALUES (?, ?)", supplier, reference);
            // Another supplier's GUID, an unknown reference and an ID of -1 must each give an
            // empty table, not an exception.
            Assert.Empty(dataAccess.GetRequestByReference(reference, Guid.NewGuid()).Tables[0].Rows);
            Assert.Empty(dataAccess.GetRequestByReference("NO-SUCH-REF", supplier).Tables[0].Rows);
            Assert.Empty(dataAccess.GetFileData(-1).Tables[0].Rows);
            Assert.Empty(dataAccess.GetRequestDigitalCertificate(-1).Tables[0].Rows);
        }

        [Fact]
        public void ErrorsReachTheCallerUnderTheRethrowPolicy()
        {
            // DatabaseFactory throws for a connection name it cannot find, and its message names
            // the missing key. ThrowsAny also accepts subclasses of the exception.
            Exception unconfigured = Assert.ThrowsAny<ConfigurationErrorsException>(() => new FileTransferDataAccess("no-such-key"));
            Assert.Contains("no-such-key", unconfigured.Message);
            // With every argument null or zero, the database rejects the procedure call, and the
            // MySqlException must reach the test.
            Assert.Throws<MySqlException>(() => dataAccess.InsertAttachment(folder, Guid.NewGuid(), null, null, null, null, null,
                null, null, 0, 0, null, null, null, 0));
        }
    }
}

// Registers a file as an attachment, finishes its upload and prints the document row read back.
using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using FileTransfer.DataAccess;

if (args.Length < 3)
{
    Console.WriteLine("usage: dotnet run --project example -- FILE DOC_FOLDER_GUID USER_GUID");
    return 1;
}

FileInfo file = new FileInfo(args[0]);
// The checksum is the uppercase hex of the SHA-256 of the whole file, read into memory at once.
// The same string goes to InsertAttachment and, as characters, to FinishUpload.
string strHash = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(file.FullName)));
FileTransferDataAccess dataAccess = new FileTransferDataAccess(null);

DataSet inserted = dataAccess.InsertAttachment(Guid.Parse(args[1]), Guid.Parse(args[2]), file.FullName, file.Name, file.Name,
    strHash, null, null, file.Name, 0, file.Length, null, null, null, 0);
long lngDocId = Convert.ToInt64(inserted.Tables[0].Rows[0]["numDocID"]);
// FinishUpload takes the checksum as a char[], which Database.CreateCommand turns back into a
// string before it binds the parameter.
dataAccess.FinishUpload(lngDocId, file.Name, file.FullName, strHash.ToCharArray());

DataTable document = dataAccess.GetFileData(lngDocId).Tables[0];
foreach (DataColumn column in document.Columns)
{
    Console.WriteLine(column.ColumnName + ": " + document.Rows[0][column]);
}
return 0;

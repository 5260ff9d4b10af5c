/*
 * Stand-in for the previous major version of LiteDB, which the person register used to read an
 * old-format database file before migrating it. No served package reads that file format, so this
 * stand-in refuses to open a file; the register's migration then reports its failure as its code
 * already does.
 */
using System;
using System.Collections.Generic;

namespace OldLiteDB
{
    public class BsonDocument
    {
    }

    public class BsonArray : List<BsonDocument>
    {
        public BsonArray(IEnumerable<BsonDocument> items) : base(items)
        {
        }
    }

    public class LiteCollection
    {
        public IEnumerable<BsonDocument> FindAll()
        {
            throw new NotSupportedException("The old database format cannot be read.");
        }
    }

    public class LiteDatabase : IDisposable
    {
        public LiteDatabase(string filename)
        {
            throw new NotSupportedException("The old database format cannot be read: " + filename);
        }

        public LiteCollection GetCollection(string name)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
        }
    }

    public static class JsonSerializer
    {
        public static string Serialize(BsonArray array)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Copies the person and club register from a read-only LiteDB file into a newly created SQLite
 * file. Any earlier target file is deleted first. The two tables and their indexes are then
 * created outside any transaction. Every person and every club read from the LiteDB collections is
 * inserted inside one transaction, which is committed at the end. Each insert loop reuses one
 * prepared command and only changes the parameter values for each row.
 */
using EResults.CardDataManagement;
using EResultsLite.PersonRegister.Model;
using System;
using System.IO;
using System.Data.SQLite;

namespace EResultsLite.Mobile
{
    public static class SqliteExporter
    {
        public static void ExportRegister(string dbPath, string sqlitePath)
        {
            // Deleting an earlier export lets the CREATE TABLE statements below run without IF NOT
            // EXISTS; a file left in place would make them fail because the tables would already
            // exist.
            if (File.Exists(sqlitePath))
                File.Delete(sqlitePath);

            using (var cn = new SQLiteConnection($"Data Source={sqlitePath};Version=3;"))
            {
                cn.Open();

                using (var cmd = new SQLiteCommand(cn))
                {
                    // Only Person gets extra indexes, on Name, ClubName and Identifier; Club has
                    // just its primary key. These statements run before the transaction begins, so
                    // if an insert later fails, the file still holds the empty tables.
                    cmd.CommandText = @"
                        CREATE TABLE Person (
                            Id TEXT PRIMARY KEY,
                            Name TEXT NOT NULL,
                            ClubName TEXT,
                            Card INTEGER,
                            LoanCard INTEGER,
                            Type INTEGER,
                            Identifier TEXT
                        );
                        CREATE INDEX idx_Person_Name ON Person(Name);
                        CREATE INDEX idx_Person_ClubName ON Person(ClubName);
                        CREATE INDEX idx_Person_Identifier ON Person(Identifier);

                        CREATE TABLE Club (
                            Id TEXT PRIMARY KEY,
                            Acronym TEXT,
                            Fullname TEXT,
                            Area TEXT,
                            Country TEXT
                        );
                    ";
                    cmd.ExecuteNonQuery();

                    // All inserts share this transaction and become permanent only through the
                    // Commit at the end; if anything throws before that, the transaction is
                    // disposed uncommitted and no rows are kept.
                    using (var tr = cn.BeginTransaction())
                    {
                        // The register is opened read-only, so the export only reads the source
                        // and never writes to it.
                        using (var litedb = new LiteDB.LiteDatabase($"filename={dbPath};readonly=true"))
                        {
                            var personCol = litedb.GetCollection<RegisterPerson>("persons");
                            var persons = personCol.FindAll();

                            using (var cmdIns = new SQLiteCommand(cn))
                            {
                                cmdIns.CommandText = @"
                                    INSERT INTO Person (Id, Name, ClubName, Card, LoanCard, Type, Identifier)
                                    VALUES (@Id, @Name, @ClubName, @Card, @LoanCard, @Type, @Identifier);
                                ";
                                // The parameters are added once with fixed types and reassigned
                                // for each row, so the insert statement is set up once per table
                                // rather than once per person.
                                var pId = cmdIns.Parameters.Add("@Id", System.Data.DbType.String);
                                var pName = cmdIns.Parameters.Add("@Name", System.Data.DbType.String);
                                var pClubName = cmdIns.Parameters.Add("@ClubName", System.Data.DbType.String);
                                var pCard = cmdIns.Parameters.Add("@Card", System.Data.DbType.Int32);
                                var pLoanCard = cmdIns.Parameters.Add("@LoanCard", System.Data.DbType.Int32);
                                var pType = cmdIns.Parameters.Add("@Type", System.Data.DbType.Int32);
                                var pIdentifier = cmdIns.Parameters.Add("@Identifier", System.Data.DbType.String);

                                foreach (var person in persons)
                                {
                                    pId.Value = person.Id.ToString();
                                    // A null Name, ClubName or Identifier is written as an empty
                                    // string, which also keeps Name within its NOT NULL rule.
                                    pName.Value = person.Name ?? "";
                                    pClubName.Value = person.ClubName ?? "";
                                    pCard.Value = person.Card;
                                    // The boolean goes into an INTEGER column as 1 for a loan card
                                    // and 0 otherwise.
                                    pLoanCard.Value = person.LoanCard ? 1 : 0;
                                    pType.Value = person.Type;
                                    pIdentifier.Value = person.Identifier ?? "";
                                    // Id is the primary key, so a second row with the same Id text
                                    // would make this call throw, and the commit below would never
                                    // run.
                                    cmdIns.ExecuteNonQuery();
                                }
                            }

                            var clubCol = litedb.GetCollection<RegisterClub>("clubs");
                            var clubs = clubCol.FindAll();

                            using (var cmdIns = new SQLiteCommand(cn))
                            {
                                cmdIns.CommandText = @"
                                    INSERT INTO Club (Id, Acronym, Fullname, Area, Country)
                                    VALUES (@Id, @Acronym, @Fullname, @Area, @Country);
                                ";
                                var pId = cmdIns.Parameters.Add("@Id", System.Data.DbType.String);
                                var pAcronym = cmdIns.Parameters.Add("@Acronym", System.Data.DbType.String);
                                var pFullname = cmdIns.Parameters.Add("@Fullname", System.Data.DbType.String);
                                var pArea = cmdIns.Parameters.Add("@Area", System.Data.DbType.String);
                                var pCountry = cmdIns.Parameters.Add("@Country", System.Data.DbType.String);

                                foreach (var club in clubs)
                                {
                                    // Club rows follow the same pattern as persons: Id is stored
                                    // as text and every null text field becomes an empty string.
                                    pId.Value = club.Id.ToString();
                                    pAcronym.Value = club.Acronym ?? "";
                                    pFullname.Value = club.Fullname ?? "";
                                    pArea.Value = club.Area ?? "";
                                    pCountry.Value = club.Country ?? "";
                                    cmdIns.ExecuteNonQuery();
                                }
                            }
                        }

                        // Nothing inserted above is made permanent until both tables have been
                        // filled.
                        tr.Commit();
                    }
                }
            }
        }
    }
}

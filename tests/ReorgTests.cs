/*
 * Runs the reorganization against the Reorganization.db SQLite file, either through a new
 * reorganization().execute() or through reorg with a context the test loads itself. Each test then
 * checks the joined log lines, or the columns of index UCERTIFICADOSFECHA that Index reads
 * straight from the file.
 */
using System;
using System.IO;
using GeneXus.Application;
using GeneXus.Configuration;
using GeneXus.Data.NTier;
using GeneXus.Programs;
using GeneXus.Reorg;
using Mono.Data.Sqlite;
using Xunit;

// Each test starts from the runtime's static state reset and from the database that
// client.exe.config names: SQL Server 2019 (user_version 15), two rows in CertificadosElectronicos.
public class ReorgTests
{
   const string Columns = "EmpresaId,CertificadoFechaInicio";

   public ReorgTests( )
   {
      // Statics outlive each test, and ReorganizesWithTheCallersContext sets this one to
      // client.exe.config.
      Config.ConfigFileName = "";
      GXReorganization.ReorgLog.Clear();
      GXReorganization.RecordCountOnly = false;
      GXReorganization.VerifySchema = true;
      GXReorganization.Failed = false;
      // File.Delete does not throw for a missing file, so a first run starts cleanly too.
      File.Delete(GXReorganization.ResumeFile);
      File.Delete("Reorganization.db");
      // The table is created with no index, so Index gives "" until a run creates one.
      Sql("PRAGMA user_version = 15; CREATE TABLE CertificadosElectronicos (EmpresaId, CertificadoFechaInicio); INSERT INTO CertificadosElectronicos VALUES (1, '2024-01-01'), (2, '2024-02-01')");
   }

   static string Sql( string sql )
   {
      using (SqliteConnection db = new SqliteConnection("Data Source=Reorganization.db"))
      {
         db.Open();
         SqliteCommand cmd = db.CreateCommand();
         cmd.CommandText = sql;
         // Convert.ToString turns both null, from statements that return no rows, and DBNull into
         // "".
         return Convert.ToString(cmd.ExecuteScalar());
      }
   }

   static string Index( )
   {
      // No such index means no rows, so group_concat is NULL and this returns "".
      return Sql("SELECT group_concat(name) FROM pragma_index_info('UCERTIFICADOSFECHA')");
   }

   static string Run( )
   {
      return string.Join("\n", new reorganization().execute().ToArray());
   }

   [Fact]
   public void CountsAndCreatesTheIndex( )
   {
      Assert.Contains("Table CertificadosElectronicos has 2 records", Run());
      Assert.Equal(Columns, Index());
   }

   [Fact]
   public void DropsAnIndexThatIsThereAndCreatesItAgain( )
   {
      // This index has one column, so getting Columns afterwards shows the run dropped it and
      // created it again.
      Sql("CREATE INDEX UCERTIFICADOSFECHA ON CertificadosElectronicos (CertificadoFechaInicio)");
      Run();
      Assert.Equal(Columns, Index());
   }

   [Fact]
   public void CountOnlyModeChangesNothing( )
   {
      GXReorganization.RecordCountOnly = true;
      Assert.Contains("has 2 records", Run());
      Assert.Equal("", Index());
   }

   [Fact]
   public void AServerOlderThan2000IsRefused( )
   {
      // The run must refuse this server, so the log has no count and no index is made.
      Sql("PRAGMA user_version = 7");
      string log = Run();
      Assert.Contains("SQL Server 2000", log);
      Assert.DoesNotContain("records", log);
      Assert.Equal("", Index());
   }

   [Fact]
   public void SqlServer2000ChecksTheUserSchemaOrSkipsTheCheck( )
   {
      Sql("PRAGMA user_version = 8");
      Run();
      Assert.Equal(Columns, Index());
      Sql("DROP INDEX UCERTIFICADOSFECHA");
      // With the check skipped, the second run still recreates the dropped index.
      GXReorganization.VerifySchema = false;
      Run();
      Assert.Equal(Columns, Index());
   }

   [Fact]
   public void AFailedBlockLeavesTheResumeFileAndTheNextRunResumes( )
   {
      // The block's statement then fails with no such column, and that error text ends up in the
      // log.
      Sql("ALTER TABLE CertificadosElectronicos RENAME COLUMN EmpresaId TO Id");
      Assert.Contains("no such column: EmpresaId", Run());
      Assert.True(File.Exists(GXReorganization.ResumeFile));
      // Version 7 would be refused if the check ran, so an index made here shows the resume run
      // skipped the check.
      Sql("ALTER TABLE CertificadosElectronicos RENAME COLUMN Id TO EmpresaId; PRAGMA user_version = 7");
      // ReorgLog is static and would still hold the first run's lines.
      GXReorganization.ReorgLog.Clear();
      Assert.DoesNotContain("records", Run());
      Assert.Equal(Columns, Index());
      Assert.False(File.Exists(GXReorganization.ResumeFile));
   }

   [Fact]
   public void ReorganizesWithTheCallersContext( )
   {
      // The config names Reorganization.db, and LoadDataStores opens it as the Default data store.
      Config.ConfigFileName = "client.exe.config";
      GxContext context = new GxContext();
      DataStoreUtil.LoadDataStores(context);
      new reorg(context).execute();
      Assert.Equal(Columns, Index());
   }

   [Fact]
   public void AFailureComesBackInTheLog( )
   {
      Sql("DROP TABLE CertificadosElectronicos");
      Assert.Contains("no such table: CertificadosElectronicos", Run());
   }
}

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
      Config.ConfigFileName = "";
      GXReorganization.ReorgLog.Clear();
      GXReorganization.RecordCountOnly = false;
      GXReorganization.VerifySchema = true;
      GXReorganization.Failed = false;
      File.Delete(GXReorganization.ResumeFile);
      File.Delete("Reorganization.db");
      Sql("PRAGMA user_version = 15; CREATE TABLE CertificadosElectronicos (EmpresaId, CertificadoFechaInicio); INSERT INTO CertificadosElectronicos VALUES (1, '2024-01-01'), (2, '2024-02-01')");
   }

   static string Sql( string sql )
   {
      using (SqliteConnection db = new SqliteConnection("Data Source=Reorganization.db"))
      {
         db.Open();
         SqliteCommand cmd = db.CreateCommand();
         cmd.CommandText = sql;
         return Convert.ToString(cmd.ExecuteScalar());
      }
   }

   static string Index( )
   {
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
}

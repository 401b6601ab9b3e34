// Stand-in for SQL Server: a SQLite database file through Mono.Data.Sqlite. It takes the T-SQL
// that src/ writes, and reports its PRAGMA user_version as the server's major version.
namespace GeneXus.Data
{
   using System;
   using System.Data;
   using System.Text.RegularExpressions;
   using Mono.Data.Sqlite;

   static class SqlServer
   {
      static SqlServer( )
      {
         SqliteFunction.RegisterFunction(typeof(SchemaName));
         SqliteFunction.RegisterFunction(typeof(UserName));
      }

      public static IDbConnection Open( string file )
      {
         IDbConnection db = new SqliteConnection("Data Source=" + file);
         db.Open();
         return db;
      }

      // SQLite has no NONCLUSTERED, and takes the table of DROP INDEX [table].[index] for a schema.
      public static IDbCommand Command( IDbConnection db, string sql )
      {
         IDbCommand cmd = db.CreateCommand();
         cmd.CommandText = Regex.Replace(sql.Replace(" NONCLUSTERED ", " "), @"DROP INDEX \[\w+\]\.", "DROP INDEX ");
         return cmd;
      }

      public static int Version( IDbConnection db )
      {
         using (IDbCommand cmd = Command(db, "PRAGMA user_version"))
         {
            return Convert.ToInt32(cmd.ExecuteScalar());
         }
      }

      [SqliteFunction(Name = "SCHEMA_NAME", Arguments = 0, FuncType = FunctionType.Scalar)]
      class SchemaName : SqliteFunction
      {
         // SQLite's name for the schema of the database file that a connection opens.
         public override object Invoke( object[] args )
         {
            return "main";
         }
      }

      [SqliteFunction(Name = "USER_NAME", Arguments = 0, FuncType = FunctionType.Scalar)]
      class UserName : SqliteFunction
      {
         public override object Invoke( object[] args )
         {
            return Environment.UserName;
         }
      }
   }
}

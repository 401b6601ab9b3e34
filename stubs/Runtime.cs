// Stand-in for the program's runtime library (the GeneXus.* namespaces): only the members that src/
// calls, running its SQL on the SQL Server stand-in of SqlServer.cs.
namespace GeneXus.Configuration
{
   public static class Config
   {
      public static string ConfigFileName = "";

      // Reads the appSettings of the config file; a relative name stands for the current directory.
      public static string GetValue( string key )
      {
         System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
         doc.Load(ConfigFileName);
         return doc.SelectSingleNode("/configuration/appSettings/add[@key='" + key + "']/@value").Value;
      }
   }
}

namespace GeneXus.Application
{
   using System.Collections.Generic;
   using GeneXus.Data;

   public interface IGxContext
   {
      IGxDataStore GetDataStore( string name );
   }

   public class GxContext : IGxContext
   {
      internal Dictionary<string, IGxDataStore> DataStores = new Dictionary<string, IGxDataStore>(System.StringComparer.OrdinalIgnoreCase);

      public IGxDataStore GetDataStore( string name )
      {
         return DataStores[name];
      }
   }
}

namespace GeneXus.Data
{
   using System.Data;

   [System.Flags]
   public enum GxErrorMask
   {
      GX_NOMASK = 0,
      GX_MASKNOTFOUND = 1,
      GX_MASKLOOPLOCK = 2
   }

   public interface IGxDataStore
   {
      IDbConnection Db { get; }
   }

   class GxDataStore : IGxDataStore
   {
      public IDbConnection Db { get; set; }
   }
}

namespace GeneXus.Data.ADO
{
   using System.Data;

   public class GxCommand
   {
      IDbCommand cmd;
      public GxErrorMask ErrorMask;

      public GxCommand( IDbConnection db, string statement, IGxDataStore dataStore, int timeout, bool hold, bool batch, object parms )
      {
         cmd = SqlServer.Command(db, statement);
      }

      // With GX_MASKNOTFOUND, an error that the object does not exist is passed over.
      public void ExecuteStmt( )
      {
         try
         {
            cmd.ExecuteNonQuery();
         }
         catch (System.Data.Common.DbException e) when ((ErrorMask & GxErrorMask.GX_MASKNOTFOUND) != 0 && e.Message.Contains("no such"))
         {
         }
      }

      public void Drop( )
      {
         cmd.Dispose();
      }
   }
}

namespace GeneXus.Data.NTier
{
   using System.Data;
   using GeneXus.Application;
   using GeneXus.Configuration;

   public interface IFieldGetter
   {
      int getInt( int id );
      string getString( int id, int size );
   }

   public interface IFieldSetter
   {
   }

   public interface ICursor : IFieldGetter
   {
      void execute( IDbConnection db );
      bool readNext( );
      void close( );
   }

   public interface IDataStoreHelper
   {
      ICursor[] getCursors( );
      void getResults( int cursor, IFieldGetter rslt, object[] buf );
   }

   public class DataStoreHelperBase
   {
   }

   public interface IDataStoreProvider
   {
      void execute( int cursor );
      int getStatus( int cursor );
      void readNext( int cursor );
      void close( int cursor );
   }

   public class DataStoreProvider : IDataStoreProvider
   {
      IDbConnection db;
      IDataStoreHelper helper;
      object[][] buffers;
      ICursor[] cursors;
      int[] status;

      public DataStoreProvider( IGxContext context, IDataStoreHelper helper, object[][] buffers )
      {
         db = context.GetDataStore("Default").Db;
         this.helper = helper;
         this.buffers = buffers;
         cursors = helper.getCursors();
         status = new int[cursors.Length];
      }

      public void execute( int cursor )
      {
         cursors[cursor].execute(db);
         readNext(cursor);
      }

      // Status 101: no row is left. Each row fetched goes to the buffer of its cursor.
      public void readNext( int cursor )
      {
         status[cursor] = cursors[cursor].readNext() ? 0 : 101;
         if ( status[cursor] == 0 )
         {
            helper.getResults(cursor, cursors[cursor], buffers[cursor]);
         }
      }

      public int getStatus( int cursor )
      {
         return status[cursor];
      }

      public void close( int cursor )
      {
         cursors[cursor].close();
      }
   }

   public static class DataStoreUtil
   {
      public static void LoadDataStores( IGxContext context )
      {
         ((GxContext)context).DataStores["Default"] = new GxDataStore { Db = SqlServer.Open(Config.GetValue("Connection-Default-File")) };
      }
   }
}

namespace GeneXus.Data.NTier.ADO
{
   using System.Data;

   public class CursorDef
   {
      internal string Statement;

      public CursorDef( string name, string statement, bool hold, GxErrorMask errorMask, bool parmsByName, IDataStoreHelper parent, object[] parms, int fetchSize, int timeout, bool cached, bool noWait )
      {
         Statement = statement;
      }
   }

   public class ForEachCursor : ICursor
   {
      CursorDef def;
      IDataReader reader;

      public ForEachCursor( CursorDef def )
      {
         this.def = def;
      }

      public void execute( IDbConnection db )
      {
         reader = SqlServer.Command(db, def.Statement).ExecuteReader();
      }

      public bool readNext( )
      {
         return reader.Read();
      }

      public void close( )
      {
         reader.Dispose();
      }

      public int getInt( int id )
      {
         return System.Convert.ToInt32(reader[id - 1]);
      }

      public string getString( int id, int size )
      {
         return System.Convert.ToString(reader[id - 1]);
      }
   }
}

namespace GeneXus.Utils
{
   using GeneXus.Application;
   using GeneXus.Data;

   public static class GXUtil
   {
      public static int DbmsVersion( IGxContext context, string dataStore )
      {
         return SqlServer.Version(context.GetDataStore(dataStore).Db);
      }

      public static bool IsSQLSERVER2005( IGxContext context, string dataStore )
      {
         return DbmsVersion(context, dataStore) >= 9;
      }
   }
}

namespace GeneXus.Resources
{
   using System.Collections.Generic;

   public static class GXResourceManager
   {
      static Dictionary<string, string> messages = new Dictionary<string, string> {
         { "GXM_bad_DBMS_version", "The database server must be SQL Server {0} or later" },
         { "GXM_fileupdate", "Updating table {0}{1}" },
         { "GXM_recordcount", "Table {0} has {1} records" },
         { "GXM_reorg_end", "Reorganization ended" },
         { "GXM_reorg_end_errors", "Reorganization ended with errors" }
      };

      public static string GetMessage( string id, object[] args )
      {
         return string.Format(messages[id], args);
      }
   }
}

namespace GeneXus.Reorg
{
   using System;
   using System.Collections;
   using System.Collections.Generic;
   using System.IO;
   using System.Linq;
   using System.Reflection;
   using GeneXus.Resources;

   public class GXReorganization
   {
      static string[] args = Environment.GetCommandLineArgs();
      // The run's modes, from the command line.
      public static bool RecordCountOnly = Array.IndexOf(args, "-recordcount") > 0;
      public static bool VerifySchema = Array.IndexOf(args, "-noverifydatabaseschema") < 0;
      public static bool Failed;
      public const string ResumeFile = "reorg.resume";
      public static ArrayList ReorgLog = new ArrayList();
      internal static Dictionary<int, string> BlockMessages = new Dictionary<int, string>();

      public GeneXus.Application.IGxContext context { get; set; }
      public bool IsMain { get; set; }

      public virtual void initialize( )
      {
      }

      public virtual void ExecForm( )
      {
      }

      public bool IsResumeMode( )
      {
         return File.Exists(ResumeFile);
      }

      public bool MustRunCheck( )
      {
         return VerifySchema && !IsResumeMode();
      }

      public bool PrintOnlyRecordCount( )
      {
         return RecordCountOnly;
      }

      public void PrintRecordCount( string table, int count )
      {
         AddMsg(GXResourceManager.GetMessage("GXM_recordcount", new object[] {table, count}), null);
      }

      // Written on the console in place of the host's message reader.
      public static void AddMsg( string msg, object[] args )
      {
         ReorgLog.Add(msg);
         Console.WriteLine(msg);
      }

      public static void SetMsg( int id, string msg )
      {
         BlockMessages[id] = msg;
      }

      public static void SetCheckError( string msg )
      {
         AddMsg(msg, null);
         NotifyError();
      }

      public static void NotifyError( )
      {
         Failed = true;
      }

      public static void NotifyEnd( )
      {
         AddMsg(GXResourceManager.GetMessage(Failed ? "GXM_reorg_end_errors" : "GXM_reorg_end", new object[0]), null);
      }

      public static bool IsBadImageFormatException( Exception e )
      {
         return e is BadImageFormatException;
      }
   }

   public static class ReorgExecute
   {
      static SortedDictionary<int, string> blocks = new SortedDictionary<int, string>();
      static Assembly program;

      public static void RegisterBlockForSubmit( int id, string name )
      {
         blocks[id] = name;
         program = Assembly.GetCallingAssembly();
      }

      // The resume file stays when a block fails, so that the next run resumes.
      public static void SubmitAll( )
      {
         File.WriteAllText(GXReorganization.ResumeFile, "");
         foreach (KeyValuePair<int, string> block in blocks)
         {
            GXReorganization.AddMsg(GXReorganization.BlockMessages[block.Key], null);
            Type type = program.GetTypes().First(t => t.IsSubclassOf(typeof(GXReorganization)) && t.GetMethod(block.Value) != null);
            GXReorganization reorganization = (GXReorganization)Activator.CreateInstance(type);
            reorganization.initialize();
            ((Action)Delegate.CreateDelegate(typeof(Action), reorganization, block.Value))();
         }
         blocks.Clear();
         File.Delete(GXReorganization.ResumeFile);
      }
   }
}

/*
 * Runs a database reorganization that counts the rows of CertificadosElectronicos and then creates
 * the UCERTIFICADOSFECHA index on (EmpresaId, CertificadoFechaInicio), recreating it if the first
 * attempt fails. execute calls initialize, which builds the cursor provider and its one-element
 * result buffers, then runs a pre-check and the reorganization steps. Cursors are referred to by
 * position: 0 counts the rows, 1 and 2 read the schema name. reorg__default supplies their SQL and
 * copies each fetched column into the matching buffer.
 */
namespace GeneXus.Programs
{
   using System;

   using GeneXus.Data;
   using GeneXus.Data.NTier;

	public class reorg : GeneXus.Reorg.GXReorganization
	{
		/// <summary>
		/// Builds its own context and loads the data stores before dsDefault is looked up, so this
		/// order must stay; IsMain marks the instance as top-level.
		/// </summary>
		public reorg( )
		{
			context = new GeneXus.Application.GxContext();
			GeneXus.Data.NTier.DataStoreUtil.LoadDataStores(context );
			dsDefault = context.GetDataStore("Default");
         this.IsMain = true;
      }

      /// <summary>
      /// Uses the caller's context, which must already have the "Default" store loaded.
      /// </summary>
      public reorg( GeneXus.Application.IGxContext context )
		{
			this.context = context;
         this.IsMain = false;
			dsDefault = context.GetDataStore("Default");
      }

      public void release( )
		{
      }

      /// <summary>
      /// initialize must run first, because PreviousCheck and TablesCount use pr_default and the
      /// buffers it creates.
      /// </summary>
      public void execute( )
      {
         initialize();
         executePrivate();
      }

      private void executePrivate( )
      {
         if ( this.PreviousCheck() )
         {
            this.ExecuteReorganization();
         }
      }

      private void FirstActions( )
      {
      }

      /// <summary>
      /// If the first CREATE throws, for whatever reason, the index is dropped and created again.
      /// Only the drop's mask includes GX_MASKNOTFOUND; a failure of the second CREATE is not
      /// caught here.
      /// </summary>
      public void ReorganizeCertificadosElectronicos( )
      {
         string cmdBuffer = "";
         try
         {
            cmdBuffer = " CREATE NONCLUSTERED INDEX [UCERTIFICADOSFECHA] ON [CertificadosElectronicos] ([EmpresaId] ,[CertificadoFechaInicio] ) " ;
            // RGZ is reused for each statement and dropped after executing.
            RGZ = new GeneXus.Data.ADO.GxCommand(dsDefault.Db, cmdBuffer,dsDefault, 0, true,false,null);
            RGZ.ErrorMask = GeneXus.Data.GxErrorMask.GX_NOMASK | GeneXus.Data.GxErrorMask.GX_MASKLOOPLOCK;
            RGZ.ExecuteStmt();
            RGZ.Drop();
         }
         catch (Exception)
         {
            cmdBuffer = " DROP INDEX [CertificadosElectronicos].[UCERTIFICADOSFECHA] " ;
            RGZ = new GeneXus.Data.ADO.GxCommand(dsDefault.Db, cmdBuffer,dsDefault, 0, true,false,null);
            RGZ.ErrorMask = GeneXus.Data.GxErrorMask.GX_MASKNOTFOUND | GeneXus.Data.GxErrorMask.GX_MASKLOOPLOCK;
            RGZ.ExecuteStmt();
            RGZ.Drop();
            cmdBuffer = " CREATE NONCLUSTERED INDEX [UCERTIFICADOSFECHA] ON [CertificadosElectronicos] ([EmpresaId] ,[CertificadoFechaInicio] ) " ;
            RGZ = new GeneXus.Data.ADO.GxCommand(dsDefault.Db, cmdBuffer,dsDefault, 0, true,false,null);
            RGZ.ErrorMask = GeneXus.Data.GxErrorMask.GX_NOMASK | GeneXus.Data.GxErrorMask.GX_MASKLOOPLOCK;
            RGZ.ExecuteStmt();
            RGZ.Drop();
         }
      }

      /// <summary>
      /// In resume mode the count is skipped and nothing is printed.
      /// </summary>
      private void TablesCount( )
      {
         if ( !this.IsResumeMode() )
         {
            /* Using cursor P00012 */
            pr_default.execute(0);
            // COUNT(*) returns one row, so the single buffer slot holds the total.
            CertificadosElectronicosCount = P00012_ACertificadosElectronicosCount[0];
            pr_default.close(0);
            this.PrintRecordCount("CertificadosElectronicos", CertificadosElectronicosCount);
         }
      }

      /// <summary>
      /// The version check runs only outside resume mode and fails below 8. When MustRunCheck is
      /// false it returns true without any queries; past that point it always returns true.
      /// </summary>
      private bool PreviousCheck( )
      {
         if ( !this.IsResumeMode() )
         {
            if ( GeneXus.Utils.GXUtil.DbmsVersion(context, "DEFAULT") < 8 )
            {
               GeneXus.Reorg.GXReorganization.SetCheckError(GeneXus.Resources.GXResourceManager.GetMessage("GXM_bad_DBMS_version", new   object[]  {"2000"}));
               return false ;
            }
         }
         if ( !this.MustRunCheck() )
         {
            return true ;
         }
         // Chooses between SCHEMA_NAME() and USER_NAME(). Each row read overwrites sSchemaVar, so
         // the last row's value is the one kept.
         if ( GeneXus.Utils.GXUtil.IsSQLSERVER2005(context, "DEFAULT") )
         {
            /* Using cursor P00023 */
            pr_default.execute(1);
            while ( (pr_default.getStatus(1) != 101) )
            {
               sSchemaVar = P00023_AsSchemaVar[0];
               nsSchemaVar = P00023_nsSchemaVar[0];
               pr_default.readNext(1);
            }
            pr_default.close(1);
         }
         else
         {
            /* Using cursor P00034 */
            pr_default.execute(2);
            while ( (pr_default.getStatus(2) != 101) )
            {
               sSchemaVar = P00034_AsSchemaVar[0];
               nsSchemaVar = P00034_nsSchemaVar[0];
               pr_default.readNext(2);
            }
            pr_default.close(2);
         }
         return true ;
      }

      private void ExecuteOnlyTablesReorganization( )
      {
         // Registers block 1 by method name; SubmitAll runs it later.
         GeneXus.Reorg.ReorgExecute.RegisterBlockForSubmit( 1 , "ReorganizeCertificadosElectronicos"  );
      }

      private void ExecuteOnlyRisReorganization( )
      {
      }

      private void ExecuteTablesReorganization( )
      {
         this.ExecuteOnlyTablesReorganization();
         this.ExecuteOnlyRisReorganization();
         GeneXus.Reorg.ReorgExecute.SubmitAll();
      }

      private void SetPrecedence( )
      {
         this.SetPrecedencetables();
         this.SetPrecedenceris();
      }

      private void SetPrecedencetables( )
      {
         // Uses the same number 1 as the block registered in ExecuteOnlyTablesReorganization.
         GeneXus.Reorg.GXReorganization.SetMsg(1, GeneXus.Resources.GXResourceManager.GetMessage("GXM_fileupdate", new   object[]  {"CertificadosElectronicos", ""}));
      }

      private void SetPrecedenceris( )
      {
      }

      /// <summary>
      /// With PrintOnlyRecordCount set, only the counts are printed and no index work is done.
      /// </summary>
      private void ExecuteReorganization( )
      {
         if ( ErrCode == 0 )
         {
            this.TablesCount();
            if ( !this.PrintOnlyRecordCount() )
            {
               this.FirstActions();
               this.SetPrecedence();
               this.ExecuteTablesReorganization();
            }
         }
      }

      public void UtilsCleanup( )
      {
         this.cleanup();
      }

      public void cleanup( )
      {
         this.CloseOpenCursors();
      }

      protected void CloseOpenCursors( )
      {
      }

      public override void initialize( )
      {
         // Each buffer array is handed over in cursor order (0, 1, 2) and filled at index 0 by
         // reorg__default.getResults.
         P00012_ACertificadosElectronicosCount = new int[1] ;
         sSchemaVar = "";
         nsSchemaVar = false;
         P00023_AsSchemaVar = new string[] {""} ;
         P00023_nsSchemaVar = new bool[] {false} ;
         P00034_AsSchemaVar = new string[] {""} ;
         P00034_nsSchemaVar = new bool[] {false} ;
         pr_default = new GeneXus.Data.NTier.DataStoreProvider(context, new GeneXus.Programs.reorg__default(),
            new Object[][] {
                new Object[] {
               P00012_ACertificadosElectronicosCount
               }
               , new Object[] {
               P00023_AsSchemaVar
               }
               , new Object[] {
               P00034_AsSchemaVar
               }
            }
         );
      }

      /// <summary>
      /// Checked in ExecuteReorganization; any value other than 0 skips the whole reorganization.
      /// </summary>
      protected short ErrCode ;
      protected int CertificadosElectronicosCount ;
      protected string sSchemaVar ;
      protected bool nsSchemaVar ;
      protected GeneXus.Data.IGxDataStore dsDefault ;
      protected GeneXus.Data.ADO.GxCommand RGZ ;
      protected GeneXus.Data.NTier.IDataStoreProvider pr_default ;
      protected int[] P00012_ACertificadosElectronicosCount ;
      protected string[] P00023_AsSchemaVar ;
      protected bool[] P00023_nsSchemaVar ;
      protected string[] P00034_AsSchemaVar ;
      protected bool[] P00034_nsSchemaVar ;
   }

   public class reorg__default : GeneXus.Data.NTier.DataStoreHelperBase, GeneXus.Data.NTier.IDataStoreHelper
   {
      /// <summary>
      /// Static and built once, so every instance shares the same cursor definitions.
      /// </summary>
      private static GeneXus.Data.NTier.ADO.CursorDef[] def ;

      /// <summary>
      /// Wraps each definition in a ForEachCursor; array positions are the cursor numbers that
      /// pr_default.execute takes.
      /// </summary>
      public GeneXus.Data.NTier.ICursor[] getCursors( )
      {
        cursorDefinitions();
        return new GeneXus.Data.NTier.ICursor[] {
          new GeneXus.Data.NTier.ADO.ForEachCursor(def[0])
         ,new GeneXus.Data.NTier.ADO.ForEachCursor(def[1])
         ,new GeneXus.Data.NTier.ADO.ForEachCursor(def[2])
       };
    }

    private void cursorDefinitions( )
    {
       // Built on first use only.
       if ( def == null )
       {
          Object[] prmP00012 = new Object[] {
          } ;
          Object[] prmP00023 = new Object[] {
          } ;
          Object[] prmP00034 = new Object[] {
          } ;
          def = new GeneXus.Data.NTier.ADO.CursorDef[] {
           new GeneXus.Data.NTier.ADO.CursorDef("P00012", "SELECT COUNT(*) FROM [CertificadosElectronicos] ", false, GxErrorMask.GX_NOMASK|GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP00012, 100,0,true,false )
          ,new GeneXus.Data.NTier.ADO.CursorDef("P00023", "SELECT SCHEMA_NAME() ", false, GxErrorMask.GX_NOMASK|GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP00023, 100,0,true,false )
          ,new GeneXus.Data.NTier.ADO.CursorDef("P00034", "SELECT USER_NAME() ", false, GxErrorMask.GX_NOMASK|GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP00034, 100,0,true,false )
          };
       }
    }

    /// <summary>
    /// Copies the first column of the current row into slot 0 of the cursor's buffer, reading
    /// strings with a length of 255. Cursor numbers outside 0 to 2 write nothing.
    /// </summary>
    public void getResults( int cursor ,IFieldGetter rslt ,Object[] buf )
    {
       switch ( cursor )
       {
             case 0 :
                ((int[]) buf[0])[0] = rslt.getInt(1);
                return;
             case 1 :
                ((string[]) buf[0])[0] = rslt.getString(1, 255);
                return;
             case 2 :
                ((string[]) buf[0])[0] = rslt.getString(1, 255);
                return;
       }
    }

    /// <summary>
    /// None of the cursors take parameters, so there is nothing to bind.
    /// </summary>
    public void setParameters( int cursor, IFieldSetter stmt, Object[] parms )
    {
    }

 }

}

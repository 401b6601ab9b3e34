/*
 * Entry point that runs the reorg class with its own context. It then records success or failure
 * and returns the reorganization log, whether started from Main, a web method call or ExecForm.
 */
namespace GeneXus.Programs {
   public class reorganization : GeneXus.Reorg.GXReorganization
   {
      public static void Main()
      {
         new reorganization().execute();
      }

      [System.Web.Services.WebMethod]
      public System.Collections.ArrayList execute( )
      {
         // The config file name is set before reorg's constructor loads the data stores, which
         // happens on the next lines.
         if ( GeneXus.Configuration.Config.ConfigFileName.Length == 0 )
         {
            GeneXus.Configuration.Config.ConfigFileName = "client.exe.config";
         }
         try
         {
            new GeneXus.Programs.reorg().execute();
            GeneXus.Reorg.GXReorganization.NotifyEnd();
         }
         catch ( System.Exception e )
         {
            // A bad image format error propagates; any other failure is reported in the log that
            // execute() returns.
            if ( GeneXus.Reorg.GXReorganization.IsBadImageFormatException(e) )
            {
               throw e;
            }
            GeneXus.Reorg.GXReorganization.NotifyError();
            GeneXus.Reorg.GXReorganization.AddMsg(e.Message, null);
         }
         return GeneXus.Reorg.GXReorganization.ReorgLog;
      }

      public override void ExecForm()
      {
         this.execute();
      }

   }
}

using System.IO;

namespace NetsuiteWebservice
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // Create the settings database from its template on the first start
            if (!File.Exists(ESDWebServiceSettings.LOCALDBFOLDERPATH))
            {
                ESDWebServiceSettings.createWebServiceDatabase();
            }

            ESDWebServiceRunner.startApp();
        }
    }
}

/*
 * Console entry point: builds ImportData from ETLConfig.xml, then loads every queued source into
 * PSA.
 */
namespace ETL
{
    class Program
    {
        static void Main(string[] args)
        {
            ImportData importData = new ImportData("ETLConfig.xml");

            importData.LoadDataToPSA();
        }
    }
}

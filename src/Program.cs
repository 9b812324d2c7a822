/*
 * Entry point that runs the reader once over its fixed input file.
 */
namespace DicomItemReader
{
    class Program
    {
        static void Main(string[] args)
        {
            Reader reader = new Reader();
            reader.pdvDecoding();
        }
    }
}

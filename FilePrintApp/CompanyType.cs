/*
 * Plain data pair: an integer ID and a name.
 */
namespace FilePrintApp
{
    public class CompanyType
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}

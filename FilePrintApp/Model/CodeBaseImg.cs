/*
 * Holds an OrgId string and an integer ImgType, both settable.
 */
namespace FilePrintApp.Model
{
    public class CodeBaseImg
    {
        public string OrgId { get; set; }
        public int ImgType { get; set; }
    }
}

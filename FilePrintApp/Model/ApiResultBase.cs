/*
 * Holds a numeric result Code and a Message text, both settable.
 */
namespace FilePrintApp.Model
{
    public class ApiResultBase
    {
        public int Code { get; set; }

        public string Message { get; set; }
    }
}

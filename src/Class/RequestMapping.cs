/*
 * Plain record linking a request name to a SCRN and field.
 */
namespace Day2Checking.Class
{
    public class RequestMapping
    {
        public string Request { get; set; }
        public string SCRN { get; set; }
        public string Field { get; set; }
    }
}

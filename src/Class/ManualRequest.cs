/*
 * Plain record of a custom id, request type and operator.
 */
namespace Day2Checking.Class
{
    public class ManualRequest
    {
        public string CustomID { get; set; }
        public string RequestType { get; set; }
        public string Operator { get; set; }
    }
}

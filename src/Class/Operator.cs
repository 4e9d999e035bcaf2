/*
 * Plain record of an operator's HoganID, team, name and role.
 */
namespace Day2Checking.Class
{
    public class Operator
    {
        public string HoganID { get; set; }
        public string Team { get; set; }
        public string Name { get; set; }
        public string Role { get; set; }
    }
}

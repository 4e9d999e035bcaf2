/*
 * Names a report by display name and id; ToString joins them as name:id, so name Daily and id 42
 * give Daily:42.
 */
namespace Day2Checking.Class
{
    public class SQReport
    {
        public SQReport() { }
        public SQReport(string name, string id)
        {
            ReportName = name;
            ReportId = id;
        }
        public string ReportName { get; set; }
        public string ReportId { get; set; }
        public string AnalysisMethod { get; set; }
        public override string ToString()
        {
            return string.Format("{0}:{1}", ReportName, ReportId);
        }
    }
}

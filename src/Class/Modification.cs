/*
 * Data holders for a recorded change: a Modification describes one customer-level action with its
 * operator, time, branch and source report, and lists per-field ModifyItem entries with old and
 * new values.
 */
using System;
using System.Collections.Generic;

namespace Day2Checking.Class
{
    public class Modification
    {
        public Modification()
        {
            // Content starts as an empty list, so items can be added without a null check.
            Content = new List<ModifyItem>();
        }
        public string CustomerName { get; set; }
        public string CustomerId { get; set; }
        public string ShortName { get; set; }
        public string AccountNumber { get; set; }
        public string Action { get; set; }
        public string FUNC { get; set; }
        public string SCRN { get; set; }
        public DateTime Time { get; set; }
        public string OperID { get; set; }
        public string TX { get; set; }
        public string Branch { get; set; }
        public string SourceRpt { get; set; }
        public List<ModifyItem> Content { get; set; }
    }

    public class ModifyItem
    {
        public string Field { get; set; }
        public string OldData { get; set; }
        public string NewData { get; set; }
        public string Operator { get; set; }
        public string Action { get; set; }
        public DateTime Time { get; set; }
        public string Branch { get; set; }
    }
}

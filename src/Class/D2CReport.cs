/*
 * Data holders with no behaviour: a D2CReport carries two dates, a team, three counts and a list
 * of ExceptionDtl records, each naming an operator, customer, action and SQMRpt.
 */
using System;
using System.Collections.Generic;

namespace Day2Checking.Class
{
    public class D2CReport
    {
        public DateTime ReportingDate { get; set; }
        public DateTime EffDate { get; set; }
        public string Team { get; set; }
        public int CustQty { get; set; }
        public int QualifiedQty { get; set; }
        public int ExceptionQty { get; set; }
        public List<ExceptionDtl> Exceptions { get; set; }
    }

    public class ExceptionDtl
    {
        public string Operator { get; set; }
        public string Customer { get; set; }
        public string Action { get; set; }
        public string SQMRpt { get; set; }
    }
}

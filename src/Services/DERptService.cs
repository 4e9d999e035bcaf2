using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using NPOI.SS.UserModel;
using System.Text.RegularExpressions;
using CR.Utils;

namespace Day2Checking.Services {
    public partial class DERptService {
        /// <summary>
        /// 如果non-existence，则创建一个空的List.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private List<string> CreateIfNull(List<string> list) {
            if (list == null) {
                return new List<string>();
            }
            else
                return list;
        }
        /// <summary>
        /// 取出DayEndRpt目录下所有满足prefix条件的报表组合起来。
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        private IEnumerable<IWorkbook> LoadDERpt(string prefix, string pwd = null) {
            string rpt_file_dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DayEndRpt");
            if (!Directory.Exists(rpt_file_dir)) {
                // A missing folder yields an empty sequence: there is nothing to read.
                return Enumerable.Empty<IWorkbook>();
            }

            // The prefix is inserted into the pattern unescaped, so regex characters in it act as
            // pattern syntax; the match runs on the file name and ignores case.
            var rpt_file_list = Directory.GetFiles(rpt_file_dir).Where(x => Regex.IsMatch(Path.GetFileName(x), string.Format(".*{0}.*\\.(xls|xlsx)$", prefix), RegexOptions.IgnoreCase));
            if (rpt_file_list.Count() == 0) {
                throw new Exception("No file found.");
            }

            // Lazy: each workbook is opened only when the caller enumerates, and repeated
            // enumeration reopens the files.
            return rpt_file_list.Select(x => File.Open(x, FileMode.Open).TransToWorkbook(pwd));
        }
        /// <summary>
        /// 读取常规的日结报告中的abnormal。
        /// </summary>
        /// <param name="custIdList"></param>
        /// <param name="accNoList"></param>
        public void DENormal(ref List<string> custIdList, ref List<string> accNoList) {
            custIdList = CreateIfNull(custIdList);
            accNoList = CreateIfNull(accNoList);

            //一个循环一份文档
            foreach (var w in LoadDERpt("manual")) {
                var sh = w.GetSheetAt(0);

                //针对每一行开始搜索
                for (int j = 1; j <= sh.LastRowNum; j++) {
                    var r = sh.GetRow(j);
                    if (r == null) continue;
                    // All spaces are removed, so "AB 12" and "AB12" count as one ID after
                    // Distinct. An absent cell reads as a blank one.
                    var custId = (r.GetCell(0).GetValue() ?? "").ToString().Trim().Replace(" ", "");
                    var accNo = (r.GetCell(1).GetValue() ?? "").ToString().Trim().Replace(" ", "");
                    custIdList.Add(custId);
                    accNoList.Add(accNo);
                }
            }
            // Duplicates are removed across all files and any entries passed in; first occurrence
            // order is kept.
            custIdList = custIdList.Distinct().ToList();
            accNoList = accNoList.Distinct().ToList();

        }



        /// <summary>
        /// 是否为空、无或者NA
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private bool IsNullOrNA(string str) {
            if (string.IsNullOrEmpty(str)) {
                return true;
            }
            if (str.Trim().ToUpper() == "N/A") {
                return true;
            }
            return false;
        }
    }
}

/*
 * Main window that joins a session loader to a report service. Load restores a locally saved
 * session and lists its reports, and closing saves it. Download stores each checked report for the
 * picked date, Generate counts one team's results and writes a PDF, and Check sets the requests
 * typed into the grid against the changes found for that date. The form implements ILogger by
 * appending to the log box, and every handler shows an exception's message in a box rather than
 * letting it escape.
 */
using CR.Core;
using CR.DataService;
using Day2Checking.Class;
using Day2Checking.Properties;
using Day2Checking.Services;
using System;
using System.Linq;
using System.Windows.Forms;

namespace Day2Checking
{
    public partial class FormMain : Form, ILogger
    {
        private readonly StorQMLoader _loader;
        private readonly StorqmService _service;

        public FormMain()
        {
            InitializeComponent();
            _loader = new StorQMLoader(this);
            _service = new StorqmService(new DBHelper(Settings.Default.testConnectionString), new MemoryCacheManager(), this, new DERptService());
            // Subscribing before the first ShowStatus means later status changes raised by the
            // loader redraw the label, while that call shows the state at start.
            _loader.statusChanted += ShowStatus;
            // Selecting the first team, AMD, keeps cboTeam.Text from being empty when Generate is
            // pressed, since the list allows no typing.
            cboTeam.SelectedIndex = 0;
            ShowStatus();
        }

        public void Log(string message)
        {
            txtLog.AppendText(message + Environment.NewLine);
        }

        private void ShowStatus()
        {
            lblStatus.Text = _loader.Status.ToString();
        }

        private void ShowReports()
        {
            // Clearing first keeps a second login from listing reports twice; a null report list
            // leaves the box empty.
            clbReports.Items.Clear();
            if (_loader.ReportList != null)
            {
                clbReports.Items.AddRange(_loader.ReportList.ToArray());
            }
        }

        #region 会话
        private void FormMain_Load(object sender, EventArgs e)
        {
            _loader.LoadLocalSession();
            ShowReports();
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            _loader.SaveSession();
        }

        private async void btnLogin_Click(object sender, EventArgs e)
        {
            try
            {
                // The reports are refreshed only after Login completes without throwing; a failure
                // lands in the catch below.
                await _loader.Login();
                ShowReports();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnUseSession_Click(object sender, EventArgs e)
        {
            try
            {
                _loader.FakeSession(txtSessionId.Text.Trim());
                ShowStatus();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void btnLogoff_Click(object sender, EventArgs e)
        {
            try
            {
                // The local copy is deleted only after the log off succeeds; if Logoff throws, the
                // saved session is kept.
                await _loader.Logoff();
                _loader.DeleteLocalSession();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 报告
        private void btnDownload_Click(object sender, EventArgs e)
        {
            try
            {
                // Only the date part of the picker is passed; the loop stops at the first failure,
                // and reports already saved stay saved.
                foreach (SQReport report in clbReports.CheckedItems)
                {
                    string content = _loader.LoadReport(report, dtpDate.Value.Date);
                    _service.SaveReport(report.ReportName, content, dtpDate.Value.Date);
                    Log($"{report.ReportName} saved.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnGenerate_Click(object sender, EventArgs e)
        {
            try
            {
                // Counts are shown before the PDF is built, so they stay visible even if
                // GeneratePDFRpt throws.
                var report = _service.GenerateReport(cboTeam.Text, dtpDate.Value.Date);
                lblCounts.Text = $"Customer Qty: {report.CustQty}  Qualified Qty: {report.QualifiedQty}  Exception Qty: {report.ExceptionQty}";
                _service.GeneratePDFRpt(report);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCheck_Click(object sender, EventArgs e)
        {
            try
            {
                // Changes for the date are matched against the grid rows; the placeholder new row
                // and rows with a blank customer id are skipped, and a cell that is not a string
                // reads as null.
                var changes = _service.AnalysisAllSQRpt(dtpDate.Value.Date);
                // The grid is filled unbound: Mono's DataGridView throws when a bound grid adds a row.
                var requests = dgvRequests.Rows.Cast<DataGridViewRow>().Where(x => !x.IsNewRow)
                    .Select(x => new ManualRequest { CustomID = x.Cells[0].Value as string, RequestType = x.Cells[1].Value as string, Operator = x.Cells[2].Value as string })
                    .Where(x => !string.IsNullOrWhiteSpace(x.CustomID)).ToList();
                var missing = _service.FindMissRequest(requests, changes)
                    .Select(x => new { Result = "Missing change", Customer = x.CustomID, x.RequestType, x.Operator });
                // An extra change with no customer id is listed under its account number.
                var over = _service.FindOverChange(requests, changes)
                    .Select(x => new { Result = "Beyond requests", Customer = x.CustomerId ?? x.AccountNumber, RequestType = x.SCRN, Operator = x.OperID });
                // Concat compiles because both anonymous types have the same property names, order
                // and types; missing requests come first in the grid.
                dgvResult.DataSource = missing.Concat(over).ToList();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
    }
}

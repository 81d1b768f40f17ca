/*
 * Shows a small progress dialog without title-bar buttons while BatchExportBLL.Export runs on a
 * background thread, which starts when the form is first shown. Export reports progress through a
 * callback. Each report is queued to the UI thread with BeginInvoke, where ShowProcess displays it
 * and keeps the latest non-null file list. After Export returns or throws, Finish runs on the UI
 * thread: it passes the kept files to SaveFile, hands each one to Clear and closes the form.
 */
using CallaRa.Import.BLL;
using CallaRa.Import.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace CallaRa.Import
{
    /// <summary>
    /// 批量导出进度窗口：在后台线程分页导出，显示百分比，导出完成后保存zip并删除临时文件
    /// </summary>
    public class ExportControl : Form
    {
        private readonly string postData;
        private readonly BatchExportBLL batchExportBLL = new BatchExportBLL();
        private readonly ProgressBar progressBar = new ProgressBar();
        private readonly Label lblProcess = new Label();

        /// <summary>
        /// 最后一页交回的临时文件
        /// </summary>
        private List<string> tempFiles;

        public ExportControl(string postData)
        {
            this.postData = postData;
            this.Text = "导出大量数据";
            this.ClientSize = new System.Drawing.Size(360, 90);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            // With the title-bar buttons removed, the form is closed by Finish once the export has
            // ended.
            this.ControlBox = false;
            this.lblProcess.SetBounds(20, 15, 320, 20);
            this.lblProcess.Text = "正在导出：0%";
            this.progressBar.SetBounds(20, 45, 320, 23);
            this.Controls.Add(this.lblProcess);
            this.Controls.Add(this.progressBar);
            // The thread starts on Shown, not in the constructor, so that the window handle
            // BeginInvoke needs already exists. IsBackground lets the process exit without waiting
            // for the thread.
            this.Shown += (sender, e) => new Thread(Run) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 后台导出
        /// </summary>
        private void Run()
        {
            try
            {
                // Export runs synchronously on this thread. Each callback is only queued to the UI
                // thread, because the controls may be touched only there, and this thread does not
                // wait for it.
                batchExportBLL.Export(postData, (process, files) => BeginInvoke(new Action(() => ShowProcess(process, files))));
            }
            catch (Exception ex)
            {
                LogUtils.WriteLog(ex, ex.ToString());
                BeginInvoke(new Action(() => MessageBox.Show(this, "导出失败，请稍后重试！", "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk)));
            }
            // Finish runs whether Export succeeded or threw. It is queued after every progress
            // update already posted from this thread, so it sees the last file list.
            BeginInvoke(new Action(Finish));
        }

        /// <summary>
        /// 显示进度
        /// </summary>
        private void ShowProcess(int process, List<string> files)
        {
            // ProgressBar.Value throws outside its default 0..100 range, so the value is clamped
            // first; for example, 120 shows as 100 and -5 shows as 0.
            process = Math.Max(0, Math.Min(100, process));
            progressBar.Value = process;
            lblProcess.Text = string.Format("正在导出：{0}%", process);
            // A report with null files keeps the previous list, so only a report that carries
            // files replaces it.
            tempFiles = files ?? tempFiles;
        }

        /// <summary>
        /// 保存zip，删除临时文件，关闭窗口
        /// </summary>
        private void Finish()
        {
            // This stays null when no report carried files, for example when Export threw early,
            // and then nothing is saved or cleared.
            if (tempFiles != null)
            {
                try
                {
                    batchExportBLL.SaveFile(tempFiles);
                }
                catch (Exception ex)
                {
                    // A save failure is only shown; the files are still cleared and the form still
                    // closes.
                    MessageBox.Show(this, ex.Message, "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                tempFiles.ForEach(batchExportBLL.Clear);
            }
            Close();
        }
    }
}

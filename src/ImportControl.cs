/*
 * Runs spreadsheet imports inside a modal Windows Forms dialog that COM script callers can create.
 * A public entry method validates a JSON parameter string, reads an Excel sheet into a DataTable,
 * strips rows already marked as imported, converts the rest through a business object, and posts
 * each converted item on a worker thread. There are two paths. One is driven by the IBusiness
 * instance chosen in the ApiName constructor. The other is a set of per-type paths that keep their
 * state in currentParam, currentTpl and tmpXlsDt. Every run sets isImporting, shows the overlay,
 * loads, converts and sends; the worker hands results back with BeginInvoke, and a completion
 * handler hides the overlay, clears the flag and redraws the grid. The same form also edits custom
 * column-mapping templates on a second panel, and ShowForm picks the visible panel before blocking
 * in ShowDialog.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Security.Permissions;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using CallaRa.Import.Utils;
using CallaRa.Import.Model;
using CallaRa.Import.Model.Bill;
using CallaRa.Import.Model.Enumeration;
using CallaRa.Import.BLL;
using CallaRa.Import.Model.Result;
using Newtonsoft.Json.Linq;
using System.Threading;
using CallaRa.Import.Interface;
using CallaRa.Import.BLL.Interfaces;
using System.Linq;

namespace CallaRa.Import
{
    /// <summary>
    /// The ProgId, Guid and ComVisible attributes let COM clients create this form by name.
    /// Implementing IObjectSafety lets a script host ask whether it may call and initialize the
    /// object; GetInterfaceSafetyOptions below decides which interface family gets which option
    /// bit.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CallaRa.Import.ImportControl")]
    [Guid("7D347F9A-2273-432C-A58A-2B0D3B6AAF5F")]
    [ComVisible(true)]
    public class ImportControl : Form, IObjectSafety
    {
        #region 属性

        /// <summary>
        /// 导入类型
        /// </summary>
        private QqdImportMethod importType = QqdImportMethod.ERP_Order_Import;

        /// <summary>
        /// 订单逻辑业务
        /// </summary>
        private OrderBLL orderBLL = new OrderBLL();

        /// <summary>
        /// 导入结果处理
        /// </summary>
        private BaseBLL baseBLL = new BaseBLL();

        /// <summary>
        /// 物流管理
        /// </summary>
        private LogisticsBLL logisticsBLL = new LogisticsBLL();

        /// <summary>
        /// 商品关联管理
        /// </summary>
        private RelationBLL relationBLL = new RelationBLL();

        /// <summary>
        /// 全渠道-ERP订单转换
        /// </summary>
        private StoreRelationBLL storeRelationBLL = new StoreRelationBLL();

        /// <summary>
        /// 网店商品
        /// </summary>
        private EShopGoodsBLL eshopGoodsBLL = new EShopGoodsBLL();

        /// <summary>
        /// 商品资料业务
        /// </summary>
        private GoodsBLL goodsBLL = new GoodsBLL();

        /// <summary>
        /// 仓库
        /// </summary>
        private StoreBLL storeBLL = new StoreBLL();

        /// <summary>
        /// 组装单
        /// </summary>
        private SuiteBLL suiteBLL = new SuiteBLL();

        /// <summary>
        /// 物流费用
        /// </summary>
        private LogisticCostBLL logisticCostBLL = new LogisticCostBLL();

        /// <summary>
        /// 当前参数
        /// </summary>
        private ImportParam currentParam;

        /// <summary>
        /// 当前接口
        /// </summary>
        private readonly IBusiness _bus;

        /// <summary>
        /// 当前模版
        /// </summary>
        private TableCfg currentTpl;

        /// <summary>
        /// 临时Xls
        /// </summary>
        private DataTable tmpXlsDt;

        /// <summary>
        /// 临时强制导入Xls
        /// </summary>
        private DataTable tmpXlsForceDt;

        /// <summary>
        /// 加载动画
        /// </summary>
        private OpaqueCommand cmd = new OpaqueCommand();

        /// <summary>
        /// 是否导入中
        /// </summary>
        private bool isImporting = false;

        /// <summary>
        /// 是否关闭了窗体
        /// </summary>
        private bool isClose = false;

        #endregion

        #region 控件

        /// <summary>
        /// Designer container released in Dispose. The control fields below are created and laid
        /// out in InitializeComponent, so no member may touch them before the constructor has
        /// called it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel PanelImport;
        private System.Windows.Forms.Button BtnExportResult;
        private System.Windows.Forms.Button BtnFresh;
        private System.Windows.Forms.Button BtnClear;
        private System.Windows.Forms.Button BtnForce;
        private System.Windows.Forms.DataGridView GridImport;
        private System.Windows.Forms.Label LblMust;
        private System.Windows.Forms.Button BtnCancel;
        private System.Windows.Forms.Button BtnSave;
        private System.Windows.Forms.DataGridView GridTplSet;
        private System.Windows.Forms.Button BtnScan;
        private System.Windows.Forms.TextBox TxtFile;
        private System.Windows.Forms.Label LblFile;
        private System.Windows.Forms.Label LblName;
        private System.Windows.Forms.TextBox TxtName;
        private System.Windows.Forms.ListBox ListBoxTpl;
        protected internal System.Windows.Forms.Panel PanelSet;
        private System.Windows.Forms.Button BtnAdd;
        private System.Windows.Forms.Button BtnDel;
        /// <summary>
        /// These four columns bind by DataPropertyName to the Required, SysField, SysFieldTip and
        /// CustomField columns of the mapping table placed in GridTplSet. CustomField is a combo
        /// column whose item list is replaced each time a template is scanned or selected.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn Required;
        private System.Windows.Forms.DataGridViewTextBoxColumn SysField;
        private System.Windows.Forms.DataGridViewTextBoxColumn SysFieldTip;
        private System.Windows.Forms.DataGridViewComboBoxColumn CustomField;

        #endregion

        /// <summary>
        /// Callback signature the order and logistics senders pass to BeginInvoke, so their
        /// aggregate BillResult reaches DoEnd or DoForceEnd on the form's own thread.
        /// </summary>
        private delegate void End(BillResult result);

        /// <summary>
        /// Same role for RelationResult, carrying the relation-style sender's aggregate to
        /// DoRelationEnd.
        /// </summary>
        private delegate void ReEnd(RelationResult result);

        /// <summary>
        /// Parameterless constructor, also chained from the ApiName constructor. It builds the
        /// controls and centers the form, but neither panel becomes visible until an entry method
        /// calls ShowForm.
        /// </summary>
        public ImportControl()
        {
            this.InitializeComponent();
            this.StartPosition = FormStartPosition.CenterScreen;
            Activate();
            this.Focus();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="enumValue"></param>
        public ImportControl(ApiName enumValue) : this()
        {
            // Resolves the IBusiness implementation for this ApiName. It then supplies parameter
            // parsing, template, conversion and result rendering for GetResponse. BtnFresh_Click,
            // BtnClear_Click and BtnExportResult_Click test whether _bus is null to choose between
            // this path and the per-type paths.
            _bus = BusinessManager.CreateInstance<IBusiness>(enumValue);
            // When the factory yields no implementation, construction fails outright. Every later
            // use of _bus on this path can therefore skip a null check.
            if (_bus == null)
            {
                throw new Exception("方法未实现");
            }
        }

        /// <summary>
        /// 执行导入
        /// </summary>
        public string GetResponse(string param, ApiName method)
        {
            // GetParam parses the raw request string. A null parse result stops the request with
            // an exception before any file is read or any dialog is shown.
            var apiParam = _bus.GetParam(param);
            if (apiParam == null)
            {
                throw new Exception("非法的请求");
            }
            // InitData loads, converts and starts sending before the dialog exists.
            // ShowForm(false) then shows the import panel and blocks in ShowDialog, so this method
            // returns its empty string only after the user closes the form.
            InitData();
            ShowForm(false);
            return string.Empty;
        }

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <returns></returns>
        private DataTable GetData()
        {
            // Unbinding first drops the previous table from the grid before the new read, which
            // matters when a refresh reuses the same form.
            if (GridImport.DataSource != null)
            {
                GridImport.DataSource = null;
            }
            // Reads the sheet named by the business template and passes its DataBeginRow through
            // to ReadExcel. A read that yields no columns is treated the same as a file that does
            // not fit the template.
            DataTable dt = XlsHelper.ReadExcel(_bus.ApiParam.Path, _bus.TableCfg.SheetName, _bus.TableCfg.DataBeginRow);
            if (dt.Columns.Count <= 0)
            {
                throw new Exception("选择的数据文件与模版不匹配");
            }
            //去掉成功的行
            if (dt.Columns[dt.Columns.Count - 1].ColumnName.Replace(" ", string.Empty) == "导入结果")
            {
                // The last column is the result column written by an earlier export. Rows whose
                // value there trims to "导入成功" were imported before. They are collected first and
                // removed afterwards, because removing while indexing forward would skip the row
                // after each removal. Example: rows 0, 1, 2 with row 1 marked successful leave
                // rows 0 and 2, and then the result column itself is dropped.
                List<DataRow> listRemove = new List<DataRow>();
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    if (dt.Rows[i] != null && dt.Rows[i][dt.Columns.Count - 1].ToString().Trim() == "导入成功")
                    {
                        listRemove.Add(dt.Rows[i]);
                    }
                }
                for (var i = 0; i < listRemove.Count; i++)
                {
                    dt.Rows.Remove(listRemove[i]);
                }
                dt.Columns.Remove("导入结果");
            }
            //去掉列名为空的列
            var remove = new List<string>();
            // Header names are trimmed in place, so " Qty " becomes "Qty" and can match a template
            // source. Columns whose name is empty are queued for removal, and the Contains check
            // keeps the queue free of duplicates.
            foreach (DataColumn col in dt.Columns)
            {
                col.ColumnName = !string.IsNullOrEmpty(col.ColumnName) ? col.ColumnName.Trim() : col.ColumnName;
                if (string.IsNullOrEmpty(col.ColumnName) && !remove.Contains(col.ColumnName))
                {
                    remove.Add(col.ColumnName);
                }
            }
            // Removal happens only after the enumeration has finished, because changing dt.Columns
            // inside the foreach above would invalidate its enumerator.
            foreach (var remo in remove)
            {
                dt.Columns.Remove(remo);
            }
            // Every source column the template maps must exist after cleanup, and the first
            // missing one aborts with the mismatch message. A file with extra columns passes; a
            // file lacking any mapped column does not.
            foreach (var col in _bus.TableCfg.ColumnsData)
            {
                if (dt.Columns.IndexOf(col.Source) < 0)
                {
                    throw new Exception("选择的数据文件与模版不匹配");
                }
            }
            // Binds the cleaned table so the user sees exactly the rows that will be converted,
            // then turns sorting off. The same table is returned to InitData as the conversion
            // input.
            GridImport.DataSource = dt;
            DisabledSeq();
            return dt;
        }

        /// <summary>
        /// 加载并且导入
        /// </summary>
        private void InitData()
        {
            // Set before any work so FormClosing refuses to close the dialog mid-import. The
            // conversion-error branch below resets it, and so does Done at the end of sending.
            isImporting = true;
            //判断文件是否使用 2019/04/01针对Excel损坏的问题
            ImportUtils.IsFileInUse(_bus.ApiParam.Path);
            //1.载入Excel
            cmd.ShowOpaqueLayer(this, 125, true);
            // An exception from GetData, such as a template mismatch, propagates to the caller
            // with the overlay still up. BtnFresh_Click is the caller that catches it and restores
            // the overlay and the flag.
            var dtxls = GetData();
            cmd.HideOpaqueLayer();
            //2.转化数据
            cmd.ShowOpaqueLayer(this, 125, true);
            string err = string.Empty;
            List<ImportResult> list = null;
            // ConvertTo returns the table to display and fills err and list through ref
            // parameters. A non-empty err means nothing is sent; the returned table replaces the
            // grid contents and the run ends here.
            var dt = _bus.ConvertTo(dtxls, ref err, ref list);
            if (!string.IsNullOrEmpty(err))
            {
                cmd.HideOpaqueLayer();
                SetFront();
                MessageBox.Show(err, "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Refresh(dt);
                // After a conversion error on this path, export, refresh and clear become visible
                // and the force button stays hidden.
                SetButtonVisible(true, true, false);
                isImporting = false;
                return;
            }
            SetFront();
            // SendData starts the worker and returns at once. The overlay shown for the conversion
            // step stays up until Done hides it.
            SendData(list, dtxls);
        }

        /// <summary>
        /// 转化Api名字
        /// </summary>
        /// <param name="apiName"></param>
        /// <returns></returns>
        private QqdImportMethod ConvertMethod(ApiName apiName)
        {
            QqdImportMethod method;
            // The ApiName field caption is parsed as a QqdImportMethod member name. If no member
            // matches, TryParse leaves method at the enum's zero value, and that value is what
            // gets posted.
            Enum.TryParse(EnumDescription.GetFieldCaption(apiName), out method);
            return method;
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="list"></param>
        /// <param name="xlsData"></param>
        /// <param name="isForce"></param>
        private void SendData(List<ImportResult> list, DataTable xlsData, bool isForce = false)
        {
            var qqdApiName = ConvertMethod(_bus.ApiName);
            // With a null or empty list there is nothing to post. The result view is refreshed
            // from a non-error ResultBase and Done runs immediately on the calling thread, which
            // also hides the overlay and clears isImporting.
            if (list?.Any() != true)
            {
                RefreshData(new ResultBase
                {
                    IsError = false
                }, _bus.TableCfg, xlsData);
                Done(qqdApiName, false);
                return;
            }
            ParamBase parambase = new ParamBase
            {
                Items = new List<ImportResult>(),
                Method = qqdApiName
            };
            // Items are posted one at a time, in list order, on a dedicated thread so the dialog's
            // message loop keeps running. Each response is handed to RefreshData through
            // BeginInvoke because the grid may only be touched from the form's thread.
            Thread t = new Thread(new ThreadStart(() =>
            {
                var childList = new List<bool>();
                foreach (var result in list)
                {
                    // Each item is serialized to JSON on its own and posted with the port from the
                    // business parameters. isForce becomes the integer flag 1 or 0 for the call.
                    ResultBase itemResult = ImportUtils.DoPost<ResultBase>(JsonConvert.SerializeObject(result), qqdApiName, _bus.ApiParam.Port,
                                                                           isForce ? 1 : 0);
                    // itemResult is a fresh local on every iteration, so each queued lambda
                    // renders its own response even though the loop has already moved on.
                    BeginInvoke(new Action(() => RefreshData(itemResult, _bus.TableCfg, xlsData)));
                    childList.Add(itemResult.IsError);
                }
                // One failed item marks the whole batch as failed; responses with IsError false,
                // true, false give isError true. Done is queued after every RefreshData call, so
                // it runs after all of them have rendered.
                var isError = childList.Any(x => x == true);
                BeginInvoke(new Action(() => Done(qqdApiName, isError)));
            }));
            // The worker is placed in a single-threaded apartment here; apartment state can only
            // be set before Start.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        /// <summary>
        /// 刷新数据
        /// </summary>
        /// <param name="result"></param>
        private void RefreshData(ResultBase result, TableCfg config, DataTable xlsData)
        {
            // The business object builds the display table from the original sheet data and one
            // response. Refresh replaces the grid's source with it, so after a batch the grid
            // holds the table built from the last response.
            var logText = _bus.GetResult(xlsData, result);
            Refresh(logText);
        }

        /// <summary>
        /// 导入完成
        /// </summary>
        /// <param name="method"></param>
        /// <param name="isError"></param>
        private void Done(QqdImportMethod method, bool isError)
        {
            // Completion for the business path. It hides the overlay left by InitData and brings
            // the form forward. Because MessageBox.Show blocks, isImporting is cleared only after
            // the completion box is dismissed, and the form still refuses to close while that box
            // is open.
            cmd.HideOpaqueLayer();
            SetFront();
            MessageBox.Show("导入完成", "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            isImporting = false;
            // Export, refresh and clear always appear here; the force button is kept hidden on
            // this path.
            SetButtonVisible(true, isError, false);
        }

        /// <summary>
        /// 获取接口版本
        /// </summary>
        /// <returns></returns>
        public string GetVersion()
        {
            // Hands DefaultSetting.Version to the script caller unchanged.
            return DefaultSetting.Version;
        }

        /// <summary>
        /// 选择文件
        /// </summary>
        /// <returns></returns>
        public string SelectFile()
        {
            // The picked file comes back as a JSON-serialized ResultData. IsSuccess is true, Data
            // holds the file name without its folder, and CustomData holds the full path. On
            // cancel no property is set; on an exception the error is logged, IsSuccess is false
            // and CustomData carries the message.
            ResultData result = new ResultData();
            try
            {
                string path = string.Empty;
                var filename = string.Empty;
                using (OpenFileDialog ofd = new OpenFileDialog())
                {
                    ofd.Filter = "Excle files(*.xls,*.xlsx)|*.xls;*.xlsx";
                    ofd.RestoreDirectory = false;
                    ofd.Multiselect = false;
                    // SetFront runs before the picker, so the dialog opens over a topmost, active
                    // form.
                    SetFront();
                    if (ofd.ShowDialog(this) == DialogResult.OK)
                    {
                        filename = ofd.SafeFileName;
                        path = ofd.FileName;
                    }
                }
                if (!string.IsNullOrEmpty(path))
                {
                    result.IsSuccess = true;
                    result.Data = filename;
                    result.CustomData = path;
                }
            }
            catch (Exception ex)
            {
                LogUtils.WriteLog(ex, ex.ToString());
                result.IsSuccess = false;
                result.CustomData = ex.Message;
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// 下载模版
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string DownTpl(string param)
        {
            var errMsg = string.Empty;
            // This overload only deserializes and runs no required-field checks. A null result or
            // a missing CustomCfg returns plain error text instead of JSON, falling back to the
            // fixed failure message when no specific one was set.
            var b = GetImportParam(param, ref errMsg);
            if (b == null || b.CustomCfg == null)
            {
                return string.IsNullOrEmpty(errMsg) ? "初始化模版失败" : errMsg;
            }
            // The blank template is first generated under BaseDirectory\Temp\Bill, then copied to
            // wherever the user chooses.
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp", "Bill");
            try
            {
                // Without a TplName a random name is used: a GUID lowercased with its hyphens
                // removed, which leaves 32 hexadecimal characters.
                var tplName = !string.IsNullOrEmpty(b.TplName) ? b.TplName : Guid.NewGuid().ToString().Replace("-", string.Empty).ToLower();
                string temppath = orderBLL.CreateTplXls(fileName, b.CustomCfg, tplName);
                using (SaveFileDialog sfd = new SaveFileDialog())
                {
                    sfd.AddExtension = true;
                    sfd.Filter = "Excle files(*.xls)|*.xls";
                    // File.Copy is called with overwrite true, so an existing target file is
                    // replaced. Cancelling skips the copy but the generated file stays in the temp
                    // folder.
                    if (sfd.ShowDialog(this) == DialogResult.OK)
                    {
                        File.Copy(temppath, sfd.FileName, true);
                    }
                }
                // An empty string means either success or cancellation. Any exception is logged
                // and its message is returned as the result.
                return string.Empty;
            }
            catch (Exception ex)
            {
                LogUtils.WriteLog(ex, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// 订单模型导入
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string ImportProfile(string param)
        {
            // GetImportParam shows its own message box on failure and returns null, so this entry
            // just returns an empty string without showing the form.
            var p = GetImportParam(param);
            if (p == null)
            {
                return string.Empty;
            }
            // currentParam must be set before LoadAndImport, which reads the path, template
            // settings and port from it. importType is left as it is; a new form starts with
            // ERP_Order_Import, the value BtnFresh_Click uses to rerun this path.
            currentParam = p;
            LoadAndImport();
            ShowForm(false);
            return string.Empty;
        }

        /// <summary>
        /// 载入Excel模版
        /// </summary>
        /// <returns></returns>
        public string LoadTpl()
        {
            // Uses the same picker as SelectFile, but a chosen file is also read as a custom
            // template. Data becomes an ImportParam holding the file name as TplName and the
            // fields ReadCustomTpl filled in. IsSuccess is true only when err stays empty.
            ResultData result = new ResultData();
            try
            {
                string path = string.Empty;
                var filename = string.Empty;
                using (OpenFileDialog ofd = new OpenFileDialog())
                {
                    ofd.Filter = "Excle files(*.xls,*.xlsx)|*.xls;*.xlsx";
                    ofd.RestoreDirectory = false;
                    ofd.Multiselect = false;
                    SetFront();
                    if (ofd.ShowDialog(this) == DialogResult.OK)
                    {
                        path = ofd.FileName;
                        filename = ofd.SafeFileName;
                    }
                }
                ImportParam p = new ImportParam();
                p.TplName = filename;
                if (!string.IsNullOrEmpty(path))
                {
                    var err = string.Empty;
                    List<string> fields = new List<string>();
                    orderBLL.ReadCustomTpl(path, ref fields, ref err);
                    p.ListField = fields;
                    result.IsSuccess = string.IsNullOrEmpty(err);
                    result.Data = p;
                    result.CustomData = err;
                }
                else
                {
                    // On cancel only CustomData is set, to an empty string. The exception branch
                    // below puts a failure message there instead.
                    result.CustomData = string.Empty;
                }
            }
            catch (Exception ex)
            {
                LogUtils.WriteLog(ex, ex.ToString());
                result.CustomData = string.Format("载入模版失败:{0}", ex.Message);
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// 网店商品关联
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string EShopGoodsImportProfile(string param)
        {
            // Uses the store-relation parameter checks, which require the shop as well as user,
            // session and company.
            ImportParam p = GetStoreRelationImportParam(param);
            if (p == null)
            {
                return string.Empty;
            }
            // importType is stored so the shared clear, export and refresh handlers know which
            // kind of sheet is loaded.
            importType = QqdImportMethod.OMS_EShopGoods_Import;
            currentParam = p;
            EShopGoodsLoadAndImport();
            ShowForm(false);
            return string.Empty;
        }
        /// <summary>
        /// Same load, convert and send sequence as LoadAndImport, but with the shop-goods business
        /// object and the relation-style sender. Unlike the order path, its error branch neither
        /// calls SetFront nor changes button visibility.
        /// </summary>
        private void EShopGoodsLoadAndImport()
        {
            isImporting = true;
            //1.载入Excel
            cmd.ShowOpaqueLayer(this, 125, true);
            EShopGoodsLoadExcel();
            cmd.HideOpaqueLayer();
            //2.转化数据
            cmd.ShowOpaqueLayer(this, 125, true);
            List<ImportStoreRelationModel> list = null;
            string err = string.Empty;
            // ConvertData reads the table EShopGoodsLoadExcel stored in tmpXlsDt together with
            // currentTpl, so the load step must run first.
            var dt = eshopGoodsBLL.ConvertData(currentParam, currentTpl, tmpXlsDt, ref err, ref list);
            if (!string.IsNullOrEmpty(err))
            {
                Refresh(dt);
                cmd.HideOpaqueLayer();
                MessageBox.Show(err, "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                isImporting = false;
                return;
            }
            // Posts with the shop-goods method. The overlay shown above stays up until
            // DoRelationEnd hides it.
            RelationSendDataToCallaRa(list, QqdImportMethod.OMS_EShopGoods_Import);
        }
        /// <summary>
        /// Follows the same cleanup rules as GetData, but the template comes from eshopGoodsBLL and
        /// the sheet is read with start-row argument 1. The cleaned table is also kept in tmpXlsDt
        /// for conversion and for result rendering.
        /// </summary>
        private void EShopGoodsLoadExcel()
        {
            if (GridImport.DataSource != null)
            {
                GridImport.DataSource = null;
            }
            this.currentTpl = eshopGoodsBLL.TableCfg();
            //判断文件是否使用 2019/04/01针对Excel损坏的问题
            ImportUtils.IsFileInUse(this.currentParam.Path);
            DataTable dt = XlsHelper.ReadExcel(this.currentParam.Path, this.currentTpl.SheetName, 1);
            if (dt.Columns.Count <= 0)
            {
                throw new Exception("选择的数据文件与模版不匹配");
            }
            //去掉成功的行 2019.4.16 支持有多列时的情况
            if (dt.Columns[dt.Columns.Count - 1].ColumnName.Replace(" ", string.Empty) == "导入结果")
            {
                // num is the index of the result column. The num > 0 guard skips row filtering
                // when that column is the only one, but the column is still dropped afterwards.
                int num = dt.Columns.Count - 1;
                if (num > 0)
                {
                    List<DataRow> listRemove = new List<DataRow>();
                    for (var i = 0; i < dt.Rows.Count; i++)
                    {
                        if (dt.Rows[i] != null && dt.Rows[i][num].ToString().Trim() == "导入成功")
                        {
                            listRemove.Add(dt.Rows[i]);
                        }
                    }
                    for (var i = 0; i < listRemove.Count; i++)
                    {
                        dt.Rows.Remove(listRemove[i]);
                    }
                }
                dt.Columns.Remove("导入结果");
            }
            //去掉列名为空的列
            var remove = new List<string>();
            foreach (DataColumn col in dt.Columns)
            {
                col.ColumnName = !string.IsNullOrEmpty(col.ColumnName) ? col.ColumnName.Trim() : col.ColumnName;
                if (string.IsNullOrEmpty(col.ColumnName) && !remove.Contains(col.ColumnName))
                {
                    remove.Add(col.ColumnName);
                }
            }
            foreach (var remo in remove)
            {
                dt.Columns.Remove(remo);
            }
            foreach (var col in currentTpl.ColumnsData)
            {
                if (dt.Columns.IndexOf(col.Source) < 0)
                {
                    throw new Exception("选择的数据文件与模版不匹配");
                }
            }
            GridImport.DataSource = dt;
            tmpXlsDt = dt;
            DisabledSeq();
        }

        /// <summary>
        /// 全渠道-ERP订单转换
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string StoreRalationImportProfile(string param)
        {
            // Validation failures are reported inside GetStoreRelationImportParam, which returns
            // null; the entry then ends without showing the form.
            ImportParam p = GetStoreRelationImportParam(param);
            if (p == null)
            {
                return string.Empty;
            }
            // Remembered so BtnFresh_Click reruns StoreRelationLoadAndImport and the clear and
            // export handlers pass the matching type.
            importType = QqdImportMethod.ERP_ConverSetRelation_Import;
            currentParam = p;
            StoreRelationLoadAndImport();
            ShowForm(false);
            return string.Empty;
        }

        /// <summary>
        /// 载入并且导入
        /// </summary>
        private void StoreRelationLoadAndImport()
        {
            // Same sequence as the shop-goods path, with storeRelationBLL for conversion. The send
            // goes through the relation-style sender and ends in DoRelationEnd.
            isImporting = true;
            //1.载入Excel
            cmd.ShowOpaqueLayer(this, 125, true);
            StoreRelationLoadExcel();
            cmd.HideOpaqueLayer();
            //2.转化数据
            cmd.ShowOpaqueLayer(this, 125, true);
            List<ImportStoreRelationModel> list = null;
            string err = string.Empty;
            // Conversion uses tmpXlsDt and currentTpl as just set by StoreRelationLoadExcel.
            var dt = storeRelationBLL.ConvertData(currentParam, currentTpl, tmpXlsDt, ref err, ref list);
            if (!string.IsNullOrEmpty(err))
            {
                Refresh(dt);
                cmd.HideOpaqueLayer();
                MessageBox.Show(err, "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                isImporting = false;
                return;
            }
            RelationSendDataToCallaRa(list, QqdImportMethod.ERP_ConverSetRelation_Import);
        }
        /// <summary>
        /// 加载Excel
        /// </summary>
        private void StoreRelationLoadExcel()
        {
            // Shares the cleanup rules with the other loaders. The template comes from
            // storeRelationBLL.TableCfg() with no parameter, and the sheet is read with start-row
            // argument 1.
            if (GridImport.DataSource != null)
            {
                GridImport.DataSource = null;
            }
            this.currentTpl = storeRelationBLL.TableCfg();
            //判断文件是否使用 2019/04/01针对Excel损坏的问题
            ImportUtils.IsFileInUse(this.currentParam.Path);
            DataTable dt = XlsHelper.ReadExcel(this.currentParam.Path, this.currentTpl.SheetName, 1);
            if (dt.Columns.Count <= 0)
            {
                throw new Exception("选择的数据文件与模版不匹配");
            }
            //去掉成功的行 2019.4.16 支持有多列时的情况
            if (dt.Columns[dt.Columns.Count - 1].ColumnName.Replace(" ", string.Empty) == "导入结果")
            {
                int num = dt.Columns.Count - 1;
                if (num > 0)
                {
                    List<DataRow> listRemove = new List<DataRow>();
                    for (var i = 0; i < dt.Rows.Count; i++)
                    {
                        if (dt.Rows[i] != null && dt.Rows[i][num].ToString().Trim() == "导入成功")
                        {
                            listRemove.Add(dt.Rows[i]);
                        }
                    }
                    for (var i = 0; i < listRemove.Count; i++)
                    {
                        dt.Rows.Remove(listRemove[i]);
                    }
                }
                dt.Columns.Remove("导入结果");
            }
            //去掉列名为空的列
            var remove = new List<string>();
            foreach (DataColumn col in dt.Columns)
            {
                col.ColumnName = !string.IsNullOrEmpty(col.ColumnName) ? col.ColumnName.Trim() : col.ColumnName;
                if (string.IsNullOrEmpty(col.ColumnName) && !remove.Contains(col.ColumnName))
                {
                    remove.Add(col.ColumnName);
                }
            }
            foreach (var remo in remove)
            {
                dt.Columns.Remove(remo);
            }
            foreach (var col in currentTpl.ColumnsData)
            {
                if (dt.Columns.IndexOf(col.Source) < 0)
                {
                    throw new Exception("选择的数据文件与模版不匹配");
                }
            }
            GridImport.DataSource = dt;
            tmpXlsDt = dt;
            DisabledSeq();
        }

        /// <summary>
        /// 物流模型导入
        /// </summary>
        /// <param name="paramStr"></param>
        /// <returns></returns>
        public string LogisticsImportProfile(string paramStr = "")
        {
            // Uses the logistics parameter checks, which do not require a shop.
            ImportParam p = GetLogisticsImportParam(paramStr);
            if (p == null)
            {
                return string.Empty;
            }
            // Stored for BtnFresh_Click and the clear and export handlers, as in the other entry
            // methods.
            importType = QqdImportMethod.ERP_Logistics_Import;
            currentParam = p;
            LogistLoadAndImport();
            ShowForm(false);
            return string.Empty;
        }

        /// <summary>
        /// 设置功能
        /// </summary>
        /// <param name="param"></param>
        public void CustomSetTpl(string param)
        {
            // The settings path only needs shop, company and an existing file; a null result means
            // the message was already shown.
            var p = GetSetParam(param);
            if (p == null)
            {
                return;
            }
            currentParam = p;
            // Lists the templates stored for company ZT. Binding a non-empty list selects its
            // first item, which raises SelectedIndexChanged and loads that template into the
            // mapping grid.
            var listTpl = orderBLL.GetCurrentTpl(p.ZT, false, true);
            ListBoxTpl.DisplayMember = "TplName";
            ListBoxTpl.DataSource = listTpl;
            // ShowForm(true) hides the import panel, shows the settings panel and blocks until the
            // form closes.
            ShowForm(true);
        }

        /// <summary>
        /// 订单参数-实现
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private ImportParam GetImportParam(string param)
        {
            try
            {
                // JSON "null" deserializes to null and is replaced by an empty ImportParam, so the
                // checks below report the missing field rather than failing on a null reference.
                var p = JsonConvert.DeserializeObject<ImportParam>(param) ?? new ImportParam();
                // The checks run in this order and the first exception stops the rest. Its message
                // is logged, shown to the user, and null is returned, which every caller treats as
                // an abort.
                ImportUtils.CheckMustParam(p.EShop, "网店");
                ImportUtils.CheckMustParam(p.User, "操作员");
                ImportUtils.CheckMustParam(p.LoginMark, "会话");
                ImportUtils.CheckMustParam(p.ZT, "公司");
                ImportUtils.CheckClearParam(p.TplName, "模板");
                ImportUtils.CheckFile(p.Path);
                return p;
            }
            catch (Exception ex)
            {
                LogUtils.WriteLog(ex, ex.ToString());
                MessageBox.Show(string.Format("初始化参数失败:{0}，请重试！", ex.Message), "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return null;
            }
        }

        /// <summary>
        /// 全渠道-ERP订单转换
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private ImportParam GetStoreRelationImportParam(string param)
        {
            try
            {
                // Checks the same fields as GetImportParam in a different order, so with several
                // fields missing a different one is reported first. Example: with both shop and
                // user missing, this method reports the user while GetImportParam reports the
                // shop.
                var p = JsonConvert.DeserializeObject<ImportParam>(param) ?? new ImportParam();
                ImportUtils.CheckMustParam(p.User, "操作员");
                ImportUtils.CheckMustParam(p.LoginMark, "会话");
                ImportUtils.CheckMustParam(p.ZT, "公司");
                ImportUtils.CheckMustParam(p.EShop, "网店");
                ImportUtils.CheckClearParam(p.TplName, "模板");
                ImportUtils.CheckFile(p.Path);
                return p;
            }
            catch (Exception ex)
            {
                LogUtils.WriteLog(ex, ex.ToString());
                MessageBox.Show(string.Format("初始化参数失败:{0}，请重试！", ex.Message), "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return null;
            }
        }

        /// <summary>
        /// 物流参数-实现
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private ImportParam GetLogisticsImportParam(string param)
        {
            try
            {
                // There is no shop check here. The relation, goods, suite and logistic-cost
                // entries all reuse this method.
                var p = JsonConvert.DeserializeObject<ImportParam>(param) ?? new ImportParam();
                ImportUtils.CheckMustParam(p.User, "操作员");
                ImportUtils.CheckMustParam(p.LoginMark, "会话");
                ImportUtils.CheckMustParam(p.ZT, "公司");
                ImportUtils.CheckClearParam(p.TplName, "模板");
                ImportUtils.CheckFile(p.Path);
                return p;
            }
            catch (Exception ex)
            {
                LogUtils.WriteLog(ex, ex.ToString());
                MessageBox.Show(string.Format("初始化参数失败:{0}，请重试！", ex.Message), "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return null;
            }
        }

        /// <summary>
        /// 设置参数-实现
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private ImportParam GetSetParam(string param)
        {
            try
            {
                // Only shop, company and file are checked; user, session and template name are not
                // required for editing templates.
                var p = JsonConvert.DeserializeObject<ImportParam>(param) ?? new ImportParam();
                ImportUtils.CheckMustParam(p.EShop, "网店");
                ImportUtils.CheckMustParam(p.ZT, "公司");
                ImportUtils.CheckFile(p.Path);
                return p;
            }
            catch (Exception ex)
            {
                LogUtils.WriteLog(ex, ex.ToString());
                MessageBox.Show(string.Format("初始化参数失败:{0}，请重试！", ex.Message), "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return null;
            }
        }

        /// <summary>
        /// 刷新
        /// </summary>
        /// <param name="dt"></param>
        private void Refresh(DataTable dt)
        {
            // Clearing the columns first makes the grid rebuild them from the new table instead of
            // keeping those of the previous one.
            this.GridImport.Columns.Clear();
            GridImport.DataSource = dt;
            GridImport.AutoGenerateColumns = true;
        }

        /// <summary>
        /// 加载并且导入
        /// </summary>
        private void LoadAndImport()
        {
            // Order import. Load stores the sheet in tmpXlsDt and the template in currentTpl,
            // conversion produces one model per order, and the order batch sender posts them.
            isImporting = true;
            //1.载入Excel
            cmd.ShowOpaqueLayer(this, 125, true);
            LoadExcel();
            cmd.HideOpaqueLayer();
            //2.转化数据
            cmd.ShowOpaqueLayer(this, 125, true);
            string err = string.Empty;
            List<ImportOrderModel> list = null;
            // orderBLL converts using currentParam and the template and sheet that LoadExcel just
            // stored.
            DataTable dt = orderBLL.ConvertData(currentParam, currentTpl, tmpXlsDt, ref err, ref list);
            if (!string.IsNullOrEmpty(err))
            {
                cmd.HideOpaqueLayer();
                SetFront();
                MessageBox.Show(err, "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Refresh(dt);
                // Unlike the other per-type paths, an order conversion error also shows the force
                // button alongside export, refresh and clear.
                SetButtonVisible(true, true, true);
                isImporting = false;
                return;
            }
            SetFront();
            // Sends with force off, so completion goes to DoEnd and the grid is rebuilt from the
            // results.
            BatchSendDataToCallaRa(list, QqdImportMethod.ERP_Order_Import);
        }

        /// <summary>
        /// 物流模块并且导入
        /// </summary>
        private void LogistLoadAndImport()
        {
            // Logistics import, built like the order sequence. Its error branch neither brings the
            // form forward nor changes the buttons.
            isImporting = true;
            //1.载入Excel
            cmd.ShowOpaqueLayer(this, 125, true);
            LogistLoadExcel();
            cmd.HideOpaqueLayer();
            //2.转化数据
            cmd.ShowOpaqueLayer(this, 125, true);
            List<ImportLigistModel> list = null;
            string err = string.Empty;
            var dt = logisticsBLL.ConvertData(currentParam, currentTpl, tmpXlsDt, ref err, ref list);
            if (!string.IsNullOrEmpty(err))
            {
                Refresh(dt);
                cmd.HideOpaqueLayer();
                MessageBox.Show(err, "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                isImporting = false;
                return;
            }
            // The logistics sender always posts with force flag 0 and always finishes in DoEnd.
            LogisticsSendDataToCallaRa(list, QqdImportMethod.ERP_Logistics_Import);
        }

        /// <summary>
        /// 加载Excel
        /// </summary>
        private void LoadExcel()
        {
            // Order loader. It follows GetData's cleanup rules, with the template from
            // orderBLL.GetTplCfg(currentParam) and start-row argument 0.
            if (GridImport.DataSource != null)
            {
                GridImport.DataSource = null;
            }

            // The template depends on currentParam, so currentParam must be assigned before this
            // runs.
            currentTpl = orderBLL.GetTplCfg(currentParam);
            //判断文件是否使用 2019/04/01针对Excel损坏的问题
            ImportUtils.IsFileInUse(this.currentParam.Path);
            DataTable dt = XlsHelper.ReadExcel(this.currentParam.Path, this.currentTpl.SheetName, 0);
            if (dt.Columns.Count <= 0)
            {
                throw new Exception("选择的数据文件与模版不匹配");
            }
            //去掉成功的行 2019.4.16 支持有多列时的情况
            if (dt.Columns[dt.Columns.Count - 1].ColumnName.Replace(" ", string.Empty) == "导入结果")
            {
                var num = dt.Columns.Count - 1;
                if (num > 0)
                {
                    List<DataRow> listRemove = new List<DataRow>();
                    for (var i = 0; i < dt.Rows.Count; i++)
                    {
                        if (dt.Rows[i] != null && dt.Rows[i][num].ToString().Trim() == "导入成功")
                        {
                            listRemove.Add(dt.Rows[i]);
                        }
                    }
                    for (var i = 0; i < listRemove.Count; i++)
                    {
                        dt.Rows.Remove(listRemove[i]);
                    }
                }
                dt.Columns.Remove("导入结果");
            }

            //去掉列名为空的列
            var remove = new List<string>();
            foreach (DataColumn col in dt.Columns)
            {
                col.ColumnName = !string.IsNullOrEmpty(col.ColumnName) ? col.ColumnName.Trim() : col.ColumnName;
                if (string.IsNullOrEmpty(col.ColumnName) && !remove.Contains(col.ColumnName))
                {
                    remove.Add(col.ColumnName);
                }
            }
            foreach (var remo in remove)
            {
                dt.Columns.Remove(remo);
            }

            foreach (var col in currentTpl.ColumnsData)
            {
                if (dt.Columns.IndexOf(col.Source) < 0)
                {
                    throw new Exception("选择的数据文件与模版不匹配");
                }
            }

            GridImport.DataSource = dt;
            tmpXlsDt = dt;
            DisabledSeq();
        }

        /// <summary>
        /// 物流Excel查询
        /// </summary>
        private void LogistLoadExcel()
        {
            // Logistics loader with the template from logisticsBLL.GetTplCfg and start-row
            // argument 0; otherwise the cleanup matches the order loader.
            if (GridImport.DataSource != null)
            {
                GridImport.DataSource = null;
            }

            this.currentTpl = this.logisticsBLL.GetTplCfg(this.currentParam);
            //判断文件是否使用 2019/04/01针对Excel损坏的问题
            ImportUtils.IsFileInUse(this.currentParam.Path);
            DataTable dt = XlsHelper.ReadExcel(this.currentParam.Path, this.currentTpl.SheetName, 0);
            if (dt.Columns.Count <= 0)
            {
                throw new Exception("选择的数据文件与模版不匹配");
            }
            //去掉成功的行 2019.4.16 支持有多列时的情况
            if (dt.Columns[dt.Columns.Count - 1].ColumnName.Replace(" ", string.Empty) == "导入结果")
            {
                var num = dt.Columns.Count - 1;
                if (num > 0)
                {
                    List<DataRow> listRemove = new List<DataRow>();
                    for (var i = 0; i < dt.Rows.Count; i++)
                    {
                        if (dt.Rows[i] != null && dt.Rows[i][num].ToString().Trim() == "导入成功")
                        {
                            listRemove.Add(dt.Rows[i]);
                        }
                    }
                    for (var i = 0; i < listRemove.Count; i++)
                    {
                        dt.Rows.Remove(listRemove[i]);
                    }
                }
                dt.Columns.Remove("导入结果");
            }

            //去掉列名为空的列
            var remove = new List<string>();
            foreach (DataColumn col in dt.Columns)
            {
                col.ColumnName = !string.IsNullOrEmpty(col.ColumnName) ? col.ColumnName.Trim() : col.ColumnName;
                if (string.IsNullOrEmpty(col.ColumnName) && !remove.Contains(col.ColumnName))
                {
                    remove.Add(col.ColumnName);
                }
            }
            foreach (var remo in remove)
            {
                dt.Columns.Remove(remo);
            }

            foreach (var col in currentTpl.ColumnsData)
            {
                if (dt.Columns.IndexOf(col.Source) < 0)
                {
                    throw new Exception("选择的数据文件与模版不匹配");
                }
            }

            GridImport.DataSource = dt;
            tmpXlsDt = dt;
            DisabledSeq();
        }

        /// <summary>
        /// 禁用手动排序
        /// </summary>
        private void DisabledSeq()
        {
            // Non-sortable columns keep the displayed order equal to the table's row order.
            // BtnForce_Click and DoForceEnd depend on that order when they use row positions.
            for (int i = 0; i < GridImport.Columns.Count; i++)
            {
                GridImport.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
        }

        /// <summary>
        /// 显示窗体
        /// </summary>
        private void ShowForm(object isSet)
        {
            // Only a bool argument does anything. True shows the template settings panel and false
            // the import panel, then ShowDialog blocks the caller until the form closes; any other
            // type returns at once.
            if (isSet is bool)
            {
                var x = Convert.ToBoolean(isSet);
                this.PanelImport.Visible = !x;
                this.PanelSet.Visible = x;
                this.ShowDialog();
            }
        }

        /// <summary>
        /// 批量发送到接口
        /// </summary>
        /// <param name="list"></param>
        private void BatchSendDataToCallaRa(List<ImportOrderModel> list, QqdImportMethod method, bool isForce = false)
        {
            // The aggregate result starts with an empty order list and the method. Only the worker
            // writes to it until it is handed to the completion handler.
            BillResult result = new BillResult
            {
                Orders = new List<BillImportInfo>(),
                Method = method,
            };
            Thread t = new Thread(new ThreadStart(() =>
            {
                foreach (var item in list)
                {                    
                    // Each order model is posted on its own with the port from currentParam. The
                    // force flag is 1 only when BtnForce_Click started the run.
                    var itemResult = ImportUtils.DoPost<BillResult>(JsonConvert.SerializeObject(item), method, currentParam.Port, isForce ? 1 : 0);
                    if (itemResult.Orders != null && itemResult.Orders.Count > 0)
                    {
                        result.Orders.AddRange(itemResult.Orders);
                    }
                    // IsError is sticky: once any response fails, it stays true. Message keeps the
                    // latest failing response's text and successful responses leave it alone.
                    // Example: ok, fail "A", ok, fail "B" ends with IsError true and Message "B".
                    result.IsError = result.IsError ? result.IsError : itemResult.IsError;
                    result.Message = !itemResult.IsError ? result.Message : itemResult.Message;
                }
                // A forced run finishes in DoForceEnd, which patches results into the existing
                // grid rows. A normal run finishes in DoEnd, which rebuilds the grid.
                if (isForce)
                {
                    this.BeginInvoke(new End(DoForceEnd), result);
                    return;
                }
                this.BeginInvoke(new End(DoEnd), result);
            }));
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        /// <summary>
        /// 物流-批量发送到接口
        /// </summary>
        /// <param name="list"></param>
        private void LogisticsSendDataToCallaRa(List<ImportLigistModel> list, QqdImportMethod method)
        {
            // Uses the same aggregation rules as the order sender, but the force flag is always 0
            // and completion always goes to DoEnd.
            BillResult result = new BillResult
            {
                Orders = new List<BillImportInfo>(),
                Method = method,
            };
            Thread t = new Thread(new ThreadStart(() =>
            {
                foreach (var item in list)
                {                 
                    var itemResult = ImportUtils.DoPost<BillResult>(JsonConvert.SerializeObject(item), method, currentParam.Port, 0);
                    if (itemResult.Orders != null && itemResult.Orders.Count > 0)
                    {
                        result.Orders.AddRange(itemResult.Orders);
                    }
                    result.IsError = result.IsError ? result.IsError : itemResult.IsError;
                    result.Message = !itemResult.IsError ? result.Message : itemResult.Message;
                }
                this.BeginInvoke(new End(DoEnd), result);
            }));
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="apiString"></param>
        private void SendDataToCallaRa(string apiString, QqdImportMethod method)
        {
            // Posts one prebuilt string as a single request, stamps the method onto the response
            // and finishes in DoEnd. result is written only on the worker before it is handed
            // over.
            BillResult result = null;
            Thread t = new Thread(new ThreadStart(() =>
            {
                result = ImportUtils.DoPost<BillResult>(apiString, method, currentParam.Port, 0);
                result.Method = method;
                this.BeginInvoke(new End(DoEnd), result);
            }));
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        /// <summary>
        /// 方法执行完毕 无强制导入
        /// </summary>
        /// <param name="result"></param>
        private void DoEnd(BillResult result)
        {
            // Runs on the form thread. It hides the overlay, shows the completion box, then clears
            // isImporting. orderBLL.GetResultShow builds the result table from currentTpl, the
            // rows in tmpXlsDt and the aggregate result, for logistics runs as well as order runs.
            cmd.HideOpaqueLayer();
            SetFront();
            MessageBox.Show("导入完成", "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            isImporting = false;
            var resultTable = orderBLL.GetResultShow(currentTpl, tmpXlsDt, result);
            Refresh(resultTable);
            // The force button appears only for an order import that had errors. A logistics run
            // with errors hides it, and an error-free order run hides it too.
            SetButtonVisible(true, result.IsError, result.IsError && result.Method == QqdImportMethod.ERP_Order_Import);
        }

        /// <summary>
        /// 方法执行完毕 强制导入
        /// </summary>
        /// <param name="result"></param>
        private void DoForceEnd(BillResult result)
        {
            cmd.HideOpaqueLayer();
            SetFront();
            MessageBox.Show("导入完成", "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            isImporting = false;
            // Results are built against tmpXlsForceDt, the filtered copy made in BtnForce_Click,
            // not the full sheet.
            var resultTable = orderBLL.GetResultShow(currentTpl, tmpXlsForceDt, result);
            // The grid's current table is copied, and each result row's TempIndex, its position in
            // the grid before filtering, picks the row that gets the new result text. Example:
            // with grid rows 0 to 3 and rows 1 and 3 already successful, results carry TempIndex 0
            // and 2 and overwrite only those rows. The grid table must still have the "导入结果"
            // column and the same row order as when the force run began.
            var tempDt = ((DataTable)GridImport.DataSource).Copy();
            foreach (DataRow row in resultTable.Rows)
            {
                var rowIndex = Convert.ToInt32(row["TempIndex"]);
                tempDt.Rows[rowIndex]["导入结果"] = row["导入结果"];
            }
            GridImport.DataSource = tempDt;
            SetButtonVisible(true, result.IsError, result.IsError && result.Method == QqdImportMethod.ERP_Order_Import);
        }

        /// <summary>
        /// 设置按钮控制是否可见
        /// </summary>
        /// <param name="isVisible"></param>
        private void SetButtonVisible(bool isVisible, bool isVisibleImport, bool isvisibleForce = false)
        {
            // Export, refresh and clear always share one visibility value, and the force button
            // follows its own argument.
            this.BtnExportResult.Visible = isVisible;
            this.BtnFresh.Visible = isVisible;
            this.BtnClear.Visible = isVisible;
            this.BtnForce.Visible = isvisibleForce;
        }

        private void ImportControl_FormClosed(object sender, FormClosedEventArgs e)
        {
            // isClose is set before ListBoxTpl loses its source, because clearing the source can
            // raise SelectedIndexChanged and the handler returns early only when this flag is set.
            // The remaining lines reset the grids, text boxes and scan button text.
            isClose = true;
            GridImport.DataSource = null;
            ListBoxTpl.DataSource = null;
            TxtName.Text = string.Empty;
            TxtFile.Text = string.Empty;
            this.BtnScan.Text = "选择模板";
            ClearDataSource();
        }

        private ImportParam GetImportParam(string param, ref string errMsg)
        {
            try
            {
                // JSON "null" gives a fresh empty ImportParam. A parse exception is logged and
                // reported through errMsg, and null is returned.
                ImportParam importParam = JsonConvert.DeserializeObject<ImportParam>(param);
                return importParam == null ? new ImportParam() : importParam;
            }
            catch (Exception e)
            {
                LogUtils.WriteLog(e, e.ToString());
                errMsg = "初始化模版失败";
                return null;
            }
        }

        private void SetFront()
        {
            // TopMost is switched on and never switched off here, so once called the form stays
            // above other windows.
            this.TopMost = true;
            this.BringToFront();
            Activate();
            this.Focus();
        }

        #region IObjectSafety 成员

        /// <summary>
        /// Interface IDs that the safety methods compare, as strings, against riid formatted with
        /// ToString("B"), which includes braces and hyphens.
        /// </summary>
        private const string _IID_IDispatch = "{00020400-0000-0000-C000-000000000046}";
        private const string _IID_IDispatchEx = "{a6ef9860-c720-11d0-9337-00a0c90dcaa9}";
        private const string _IID_IPersistStorage = "{0000010A-0000-0000-C000-000000000046}";
        private const string _IID_IPersistStream = "{00000109-0000-0000-C000-000000000046}";
        private const string _IID_IPersistPropertyBag = "{37D84F60-42CB-11CE-8135-00AA004BB851}";

        /// <summary>
        /// Option bits reported to the host: the caller bit covers scripting and the data bit
        /// covers initialization from persisted data.
        /// </summary>
        private const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;
        private const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;
        private const int S_OK = 0;
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        /// <summary>
        /// Both flags start true and nothing in the form changes them, so each recognized interface
        /// family always gets its own bit enabled.
        /// </summary>
        private bool _fSafeForScripting = true;
        private bool _fSafeForInitializing = true;

        /// <summary>
        /// Both option bits are reported as supported before the switch, whatever the interface.
        /// The dispatch cases enable only the caller bit and the persistence cases only the data
        /// bit. Any other ID returns E_NOINTERFACE and leaves pdwEnabledOptions as the host passed
        /// it.
        /// </summary>
        public int GetInterfaceSafetyOptions(ref Guid riid, ref int pdwSupportedOptions, ref int pdwEnabledOptions)
        {
            int Rslt = E_FAIL;

            string strGUID = riid.ToString("B");
            pdwSupportedOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;
            switch (strGUID)
            {
                case _IID_IDispatch:
                case _IID_IDispatchEx:
                    Rslt = S_OK;
                    pdwEnabledOptions = 0;
                    if (_fSafeForScripting == true)
                        pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER;
                    break;
                case _IID_IPersistStorage:
                case _IID_IPersistStream:
                case _IID_IPersistPropertyBag:
                    Rslt = S_OK;
                    pdwEnabledOptions = 0;
                    if (_fSafeForInitializing == true)
                        pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_DATA;
                    break;
                default:
                    Rslt = E_NOINTERFACE;
                    break;
            }

            return Rslt;
        }

        /// <summary>
        /// The requested options are masked and must equal exactly the one bit of that family.
        /// Example for a dispatch ID: mask 3 with enabled 1 gives 1, so S_OK; enabled 3 gives 3,
        /// which is not 1, so E_FAIL stays.
        /// </summary>
        public int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions)
        {
            int Rslt = E_FAIL;

            string strGUID = riid.ToString("B");
            switch (strGUID)
            {
                case _IID_IDispatch:
                case _IID_IDispatchEx:
                    if (((dwEnabledOptions & dwOptionSetMask) == INTERFACESAFE_FOR_UNTRUSTED_CALLER) && (_fSafeForScripting == true))
                        Rslt = S_OK;
                    break;
                case _IID_IPersistStorage:
                case _IID_IPersistStream:
                case _IID_IPersistPropertyBag:
                    if (((dwEnabledOptions & dwOptionSetMask) == INTERFACESAFE_FOR_UNTRUSTED_DATA) && (_fSafeForInitializing == true))
                        Rslt = S_OK;
                    break;
                default:
                    Rslt = E_NOINTERFACE;
                    break;
            }

            return Rslt;
        }

        #endregion

        /// <summary>
        /// 清除导入结果
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClear_Click(object sender, EventArgs e)
        {
            // Clears results in the file currently in use. The business path passes its TableCfg;
            // per-type paths pass importType and no template. An empty message means success.
            string msg = string.Empty;
            if (this._bus != null)
            {
                msg = this.baseBLL.ClearImportResult(this._bus.ApiParam.Path, importType, this._bus.TableCfg);
            }
            else
            {
                msg = this.baseBLL.ClearImportResult(this.currentParam.Path, importType, null);
            }
            MessageBox.Show(!string.IsNullOrEmpty(msg) ? string.Format("清除失败：{0}", msg) : "清除成功", "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// 强制导入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnForce_Click(object sender, EventArgs e)
        {
            // Answering No abandons the force run; only Yes continues.
            if (MessageBox.Show("强制导入只能导入地址信息异常的订单,是否要强制导入异常订单,手动在全渠道中更改？", "管家婆全渠道服务工具", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
            {
                return;
            }
            isImporting = true;
            cmd.ShowOpaqueLayer(this, 125, true);
            // The grid table is copied so filtering does not disturb what is displayed. Each row
            // gets its position as TempIndex before any removal. The loop runs from the last row
            // down, so removing row i never shifts a row not yet visited. A row whose result text
            // contains "导入成功" anywhere is dropped.
            var tempTable = ((DataTable)GridImport.DataSource).Copy();
            tempTable.Columns.Add("TempIndex", typeof(int));
            for (var i = tempTable.Rows.Count - 1; i >= 0; i--)
            {
                var row = tempTable.Rows[i];
                row["TempIndex"] = i;
                if (row["导入结果"]?.ToString()?.Contains("导入成功") == true)
                {
                    tempTable.Rows.Remove(row);
                }
            }
            // Dropping the result column leaves the sheet's own columns plus TempIndex for
            // conversion. The filtered copy is kept in tmpXlsForceDt for DoForceEnd.
            tempTable.Columns.Remove("导入结果");
            tmpXlsForceDt = tempTable;
            //2.转化数据
            string err = string.Empty;
            List<ImportOrderModel> list = null;
            // Conversion reuses currentParam and currentTpl from the last order load, so a force
            // run needs LoadAndImport to have run on this form first. On error the returned table
            // replaces the grid.
            DataTable dt = orderBLL.ConvertData(currentParam, currentTpl, tempTable, ref err, ref list);
            if (!string.IsNullOrEmpty(err))
            {
                Refresh(dt);
                cmd.HideOpaqueLayer();
                SetFront();
                MessageBox.Show(err, "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                isImporting = false;
                return;
            }
            SetFront();
            // force true selects the forced post flag and routes completion to DoForceEnd.
            this.BatchSendDataToCallaRa(list, QqdImportMethod.ERP_Order_Import, true);
        }

        /// <summary>
        /// 重新加载Excel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnFresh_Click(object sender, EventArgs e)
        {
            // The business path's file takes priority over currentParam. With no path at all the
            // button does nothing.
            var path = this._bus == null ? this.currentParam?.Path : this._bus.ApiParam.Path;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            if (MessageBox.Show(string.Format("是否确定放弃对当前导入结果的保存并且重新加载“{0}”的数据？", path), "管家婆全渠道服务工具", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
            {
                return;
            }
            try
            {
                // The business path reruns InitData and stops here. Otherwise importType, set by
                // whichever entry opened the form, picks the per-type sequence to rerun.
                if (this._bus != null)
                {
                    this.InitData();
                    return;
                }

                switch (importType)
                {
                    case QqdImportMethod.ERP_Order_Import:
                        LoadAndImport();
                        break;
                    case QqdImportMethod.ERP_Logistics_Import:
                        LogistLoadAndImport();
                        break;
                    case QqdImportMethod.ERP_Relation_Import:
                        RelationLoadAndImport();
                        break;
                    case QqdImportMethod.ERP_Goods_Import:
                        GoodsLoadAndImport();
                        break;
                    case QqdImportMethod.ERP_Suite_Import:
                        SuiteLoadAndImport();
                        break;
                    case QqdImportMethod.ERP_LogisticCost_Import:
                        LogisticCostLoadAndImport();
                        break;
                    case QqdImportMethod.ERP_Store_Import:
                        StoreLoadAndImport();
                        break;
                    case QqdImportMethod.ERP_ConverSetRelation_Import:
                        StoreRelationLoadAndImport();
                        break;
                    case QqdImportMethod.OMS_EShopGoods_Import:
                        EShopGoodsLoadAndImport();
                        break;
                }
            }
            catch (Exception ex)
            {
                //重新加载失败：恢复界面，允许关闭
                LogUtils.WriteLog(ex, ex.ToString());
                // Conversion errors never reach this catch, because they come back through err.
                // Only load-step exceptions such as a template mismatch or an unreadable file do.
                cmd.HideOpaqueLayer();
                isImporting = false;
                MessageBox.Show(ex.Message, "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

        }

        private void BtnExportResult_Click(object sender, EventArgs e)
        {


            string msg = string.Empty;
            if (this._bus != null)
            {
                // Writes the grid's current table back against the source file path. Only the
                // business path passes a template to the export.
                msg = this.baseBLL.ExportResult(this._bus.ApiParam.Path, (DataTable)GridImport.DataSource, importType, this._bus.TableCfg);
            }
            else
            {
                msg = this.baseBLL.ExportResult(this.currentParam.Path, (DataTable)GridImport.DataSource, importType);

            }
            msg = !string.IsNullOrEmpty(msg) ? string.Format("导出失败：{0}", msg) : "导出成功";
            MessageBox.Show(msg, "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void ImportControl_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling the close keeps the form, and the worker's pending callbacks, alive until
            // a completion handler clears the flag.
            if (isImporting)
            {
                e.Cancel = true;
                MessageBox.Show("正在执行导入，请耐心等待", "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void BtnAdd_Click(object sender, EventArgs e)
        {
            // Only rows are cleared; the bound table and its columns stay, and scanning a new file
            // binds a fresh table anyway.
            TxtName.Text = string.Empty;
            TxtFile.Text = string.Empty;
            ClearDataSource();
            BtnScan.Text = "选择模板";
        }

        private void BtnDel_Click(object sender, EventArgs e)
        {
            // SelectedItem is null when nothing is selected, which the check below reports.
            var tpl = (ImportTpl)ListBoxTpl.SelectedItem;
            if (tpl == null)
            {
                MessageBox.Show("请选择需要删除的模版！", "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (MessageBox.Show(string.Format("确定要删除模版【{0}】", tpl.TplName), "管家婆全渠道服务工具", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                try
                {
                    File.Delete(tpl.TplPath);
                    // The companion config file shares the template's name with "cfg" in place of
                    // the extension. Example: "a.xls" loses 3 characters, giving "a." plus "cfg",
                    // which is "a.cfg". "a.xlsx" loses 4 and also gives "a.cfg". Any other ending
                    // also loses 4 characters.
                    int plus = tpl.TplPath.EndsWith(".xls") ? 3 : 4;
                    File.Delete(string.Format("{0}cfg", tpl.TplPath.Substring(0, tpl.TplPath.Length - plus)));
                    MessageBox.Show("删除模版成功！", "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    // Re-reads the company's template list so the deleted entry disappears.
                    ListBoxTpl.DataSource = orderBLL.GetCurrentTpl(currentParam.ZT, false, true);
                }
                catch (Exception ex)
                {
                    LogUtils.WriteLog(ex, ex.ToString());
                    MessageBox.Show(string.Format("删除模版失败：{0}！", ex.Message), "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
        }

        private void BtnScan_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "Excle files(*.xls,*.xlsx)|*.xls;*.xlsx";
                ofd.RestoreDirectory = false;
                ofd.Multiselect = false;
                if (ofd.ShowDialog(this) == DialogResult.OK)
                {
                    TxtFile.Text = ofd.FileName;
                    this.BtnScan.Text = "重新选择";
                    cmd.ShowOpaqueLayer(this, 125, true);
                    // ReadCustomTpl returns null on failure and puts the reason in err. TxtFile
                    // and the button text were already updated before the read.
                    var path = Path.GetFullPath(ofd.FileName);
                    List<string> fields = new List<string>();
                    var err = string.Empty;
                    DataTable dt = orderBLL.ReadCustomTpl(path, ref fields, ref err);
                    if (dt == null)
                    {
                        cmd.HideOpaqueLayer();
                        MessageBox.Show(string.Format("载入模版失败：{0}", err), "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }
                    // The field list is given to the combo column before the rows are bound, so
                    // cell values already have a list to match. AutoGenerateColumns false keeps
                    // just the four designer columns.
                    DataGridViewComboBoxColumn column = (DataGridViewComboBoxColumn)GridTplSet.Columns["CustomField"];
                    column.DataSource = fields;
                    this.GridTplSet.AutoGenerateColumns = false;
                    this.GridTplSet.DataSource = dt;
                    cmd.HideOpaqueLayer();
                }
            }
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            // A name is always required, and so is a bound table with at least one row. The
            // message differs only by whether a file was picked, telling the user to pick one or
            // to reload it.
            if (string.IsNullOrEmpty(TxtName.Text))
            {
                MessageBox.Show("请输入模板名称", "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            var dt = (DataTable)GridTplSet.DataSource;
            if (string.IsNullOrEmpty(TxtFile.Text))
            {
                if (dt == null || dt.Rows.Count == 0)
                {
                    MessageBox.Show("请选择模版文件", "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
            }
            else
            {
                if (dt == null || dt.Rows.Count == 0)
                {
                    MessageBox.Show("请重新选择模版文件载入", "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
            }

            DataGridViewComboBoxColumn column = (DataGridViewComboBoxColumn)GridTplSet.Columns["CustomField"];
            // The fields are read back from the combo column, where BtnScan_Click or the template
            // list selection put them. SaveCustomTpl stores the mapping under company ZT with the
            // typed name.
            var fields = (List<string>)column.DataSource;
            string err = orderBLL.SaveCustomTpl(dt, fields, currentParam.ZT, TxtName.Text);
            var result = string.IsNullOrEmpty(err);
            if (result)
            {
                // The list is reloaded only after a successful save.
                ListBoxTpl.DataSource = orderBLL.GetCurrentTpl(currentParam.ZT, false, true);
            }
            MessageBox.Show(result ? "保存成功" : string.Format("保存失败：{0}", err), "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Close goes through FormClosing, so it is refused while an import is running.
            if (MessageBox.Show("确定要退出吗？", "管家婆全渠道服务工具", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                this.Close();
            }
        }

        private void ListBoxTpl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (isClose)
            {
                return;
            }
            // With nothing selected, an empty ImportTpl is used and its TplPath is passed to
            // LoadCustomTpl unchanged.
            ImportTpl tpl = ((ImportTpl)ListBoxTpl.SelectedItem ?? new ImportTpl());
            if (tpl != null)
            {
                var fields = new List<string>();
                var err = string.Empty;
                DataTable dt = orderBLL.LoadCustomTpl(tpl.TplPath, ref fields, ref err);
                if (dt == null)
                {
                    ClearDataSource();
                    TxtName.Text = string.Empty;
                    TxtFile.Text = string.Empty;
                    MessageBox.Show(string.Format("载入模版失败：{0}", err), "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                this.GridTplSet.AutoGenerateColumns = false;
                this.GridTplSet.DataSource = dt;
                DataGridViewComboBoxColumn column = (DataGridViewComboBoxColumn)GridTplSet.Columns["CustomField"];
                column.DataSource = fields;
            }
            else
            {
                ClearDataSource();
            }
            // Shows the template name and empties the file box, since a stored template is loaded
            // without a picked file; the scan button returns to its initial text.
            TxtName.Text = tpl.TplName;
            TxtFile.Text = string.Empty;
            this.BtnScan.Text = "选择模板";
        }

        private void GridTplSet_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // A negative column index means a row-header cell, which has no entry in Columns to
            // look up.
            if (e.ColumnIndex < 0)
                return;

            //用e.CellStyle来设置单元格颜色
            string colName = this.GridTplSet.Columns[e.ColumnIndex].Name;
            // Tips are drawn gray. A non-empty Required marker is drawn red, matching the red
            // asterisk beside the name box.
            switch (colName)
            {
                case "SysFieldTip":
                    e.CellStyle.ForeColor = Color.Gray;
                    break;
                case "Required":
                    if (e.Value != null && !string.IsNullOrEmpty(e.Value.ToString()))
                    {
                        e.CellStyle.ForeColor = Color.Red;
                    }
                    break;
            }
        }

        private void ClearDataSource()
        {
            // Keeps the table, and with it the column layout, while dropping its rows. When
            // nothing is bound, null is simply bound again.
            var dt = (DataTable)GridTplSet.DataSource;
            if (dt != null && dt.Rows.Count > 0)
            {
                dt.Rows.Clear();
            }

            this.GridTplSet.AutoGenerateColumns = false;
            this.GridTplSet.DataSource = dt;
        }

        public string RalationImportProfile(string param)
        {
            // Relation import reuses the logistics parameter checks, so no shop is required.
            ImportParam p = GetLogisticsImportParam(param);
            if (p == null)
            {
                return string.Empty;
            }
            importType = QqdImportMethod.ERP_Relation_Import;
            currentParam = p;
            RelationLoadAndImport();
            ShowForm(false);
            return string.Empty;
        }

        /// <summary>
        /// 载入并且导入
        /// </summary>
        private void RelationLoadAndImport()
        {
            // Relation import: the sheet is loaded with relationBLL's template, conversion yields
            // models sent by the relation-style sender, and DoRelationEnd renders the results.
            isImporting = true;
            //1.载入Excel
            cmd.ShowOpaqueLayer(this, 125, true);
            RelationLoadExcel();
            cmd.HideOpaqueLayer();
            //2.转化数据
            cmd.ShowOpaqueLayer(this, 125, true);
            List<ImportLigistModel> list = null;
            string err = string.Empty;
            var dt = relationBLL.ConvertData(currentParam, currentTpl, tmpXlsDt, ref err, ref list);
            if (!string.IsNullOrEmpty(err))
            {
                Refresh(dt);
                cmd.HideOpaqueLayer();
                MessageBox.Show(err, "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                isImporting = false;
                return;
            }
            RelationSendDataToCallaRa(list, QqdImportMethod.ERP_Relation_Import);
        }

        /// <summary>
        /// Always returns true; every failure leaves this method as an exception. The template
        /// comes from relationBLL and the sheet is read with start-row argument 1.
        /// </summary>
        private bool RelationLoadExcel()
        {
            if (GridImport.DataSource != null)
            {
                GridImport.DataSource = null;
            }

            this.currentTpl = this.relationBLL.GetTplCfg(this.currentParam);
            ImportUtils.IsFileInUse(this.currentParam.Path);
            DataTable dt = XlsHelper.ReadExcel(this.currentParam.Path, this.currentTpl.SheetName, 1);
            if (dt.Columns.Count <= 0)
            {
                throw new Exception("选择的数据文件与模版不匹配");
            }
            if (dt.Columns[dt.Columns.Count - 1].ColumnName.Replace(" ", string.Empty) == "导入结果")
            {
                var num = dt.Columns.Count - 1;
                if (num > 0)
                {
                    List<DataRow> listRemove = new List<DataRow>();
                    for (var i = 0; i < dt.Rows.Count; i++)
                    {
                        if (dt.Rows[i] != null && dt.Rows[i][num].ToString().Trim() == "导入成功")
                        {
                            listRemove.Add(dt.Rows[i]);
                        }
                    }
                    for (var i = 0; i < listRemove.Count; i++)
                    {
                        dt.Rows.Remove(listRemove[i]);
                    }
                }
                dt.Columns.Remove("导入结果");
            }

            var remove = new List<string>();
            foreach (DataColumn col in dt.Columns)
            {
                col.ColumnName = !string.IsNullOrEmpty(col.ColumnName) ? col.ColumnName.Trim() : col.ColumnName;
                if (string.IsNullOrEmpty(col.ColumnName) && !remove.Contains(col.ColumnName))
                {
                    remove.Add(col.ColumnName);
                }
            }
            foreach (var remo in remove)
            {
                dt.Columns.Remove(remo);
            }

            foreach (var col in currentTpl.ColumnsData)
            {
                if (dt.Columns.IndexOf(col.Source) < 0)
                {
                    throw new Exception("选择的数据文件与模版不匹配");
                }
            }

            GridImport.DataSource = dt;
            tmpXlsDt = dt;
            DisabledSeq();
            return true;
        }

        /// <summary>
        /// 批量发送到接口 商品关联
        /// </summary>
        /// <param name="list"></param>
        private void RelationSendDataToCallaRa<T>(List<T> list, QqdImportMethod method) where T : ImportLigistModel
        {
            // Aggregates responses the same way as the order sender: orders are appended, IsError
            // is sticky and Message keeps the latest failing text. The force flag is always 0.
            RelationResult result = new RelationResult
            {
                Orders = new List<RelationImportInfo>()
             
            };
            Thread t = new Thread(new ThreadStart(() =>
            {
                // i counts list positions, and each item's SepIndex is set before serialization so
                // the position travels with its request. Example: the third item is posted with
                // SepIndex 2.
                int i = 0;
                foreach (var item in list)
                {
                    item.SepIndex = i;
                    var itemResult = ImportUtils.DoPost<RelationResult>(JsonConvert.SerializeObject(item), method, currentParam.Port, 0);
                    if (itemResult.Orders != null && itemResult.Orders.Count > 0)
                    {
                        result.Orders.AddRange(itemResult.Orders);
                    }
                    result.IsError = result.IsError ? result.IsError : itemResult.IsError;
                    result.Message = !itemResult.IsError ? result.Message : itemResult.Message;
                    i++;
                }
                // All relation-style imports (shop goods, store relation, relation, goods, suite,
                // logistic cost, store) finish here.
                this.BeginInvoke(new ReEnd(DoRelationEnd), result);
            }));
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        /// <summary>
        /// 方法执行完毕
        /// </summary>
        /// <param name="result"></param>
        private void DoRelationEnd(RelationResult result)
        {
            // Results for every relation-style import are rendered through
            // relationBLL.GetResultShow with currentTpl and tmpXlsDt. The force button stays
            // hidden because its argument defaults to false.
            cmd.HideOpaqueLayer();
            SetFront();
            MessageBox.Show("导入完成", "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            isImporting = false;
            var resultTable = relationBLL.GetResultShow(currentTpl, tmpXlsDt, result);
            Refresh(resultTable);
            SetButtonVisible(true, result.IsError);
        }

        /// <summary>
        /// Goods import: logistics parameter checks, importType ERP_Goods_Import, then a blocking
        /// import dialog.
        /// </summary>
        public string GoodsImportProfile(string param)
        {
            ImportParam p = GetLogisticsImportParam(param);
            if (p == null)
            {
                return string.Empty;
            }
            importType = QqdImportMethod.ERP_Goods_Import;
            currentParam = p;
            GoodsLoadAndImport();
            ShowForm(false);
            return string.Empty;
        }

        /// <summary>
        /// 载入并且导入
        /// </summary>
        private void GoodsLoadAndImport()
        {
            // Same sequence as the relation path, with goodsBLL doing the conversion.
            isImporting = true;
            //1.载入Excel
            cmd.ShowOpaqueLayer(this, 125, true);
            GoodsLoadExcel();
            cmd.HideOpaqueLayer();
            //2.转化数据
            cmd.ShowOpaqueLayer(this, 125, true);
            List<ImportLigistModel> list = null;
            string err = string.Empty;
            var dt = goodsBLL.ConvertData(currentParam, currentTpl, tmpXlsDt, ref err, ref list);
            if (!string.IsNullOrEmpty(err))
            {
                Refresh(dt);
                cmd.HideOpaqueLayer();
                MessageBox.Show(err, "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                isImporting = false;
                return;
            }
            RelationSendDataToCallaRa(list, QqdImportMethod.ERP_Goods_Import);
        }

        /// <summary>
        /// 加载Excel
        /// </summary>
        private bool GoodsLoadExcel()
        {
            // Loader with the template from goodsBLL and start-row argument 1; it always returns
            // true, and failures throw.
            if (GridImport.DataSource != null)
            {
                GridImport.DataSource = null;
            }

            this.currentTpl = this.goodsBLL.GetTplCfg(this.currentParam);
            ImportUtils.IsFileInUse(this.currentParam.Path);
            DataTable dt = XlsHelper.ReadExcel(this.currentParam.Path, this.currentTpl.SheetName, 1);
            if (dt.Columns.Count <= 0)
            {
                throw new Exception("选择的数据文件与模版不匹配");
            }
            if (dt.Columns[dt.Columns.Count - 1].ColumnName.Replace(" ", string.Empty) == "导入结果")
            {
                var num = dt.Columns.Count - 1;
                if (num > 0)
                {
                    List<DataRow> listRemove = new List<DataRow>();
                    for (var i = 0; i < dt.Rows.Count; i++)
                    {
                        if (dt.Rows[i] != null && dt.Rows[i][num].ToString().Trim() == "导入成功")
                        {
                            listRemove.Add(dt.Rows[i]);
                        }
                    }
                    for (var i = 0; i < listRemove.Count; i++)
                    {
                        dt.Rows.Remove(listRemove[i]);
                    }
                }
                dt.Columns.Remove("导入结果");
            }

            var remove = new List<string>();
            foreach (DataColumn col in dt.Columns)
            {
                col.ColumnName = !string.IsNullOrEmpty(col.ColumnName) ? col.ColumnName.Trim() : col.ColumnName;
                if (string.IsNullOrEmpty(col.ColumnName) && !remove.Contains(col.ColumnName))
                {
                    remove.Add(col.ColumnName);
                }
            }
            foreach (var remo in remove)
            {
                dt.Columns.Remove(remo);
            }

            foreach (var col in currentTpl.ColumnsData)
            {
                if (dt.Columns.IndexOf(col.Source) < 0)
                {
                    throw new Exception("选择的数据文件与模版不匹配");
                }
            }

            GridImport.DataSource = dt;
            tmpXlsDt = dt;
            DisabledSeq();
            return true;
        }

        /// <summary>
        /// 组装单导入
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string SuiteImportProfile(string param)
        {
            // Suite import, also validated with the logistics checks.
            ImportParam p = GetLogisticsImportParam(param);
            if (p == null)
            {
                return string.Empty;
            }
            importType = QqdImportMethod.ERP_Suite_Import;
            currentParam = p;
            SuiteLoadAndImport();
            ShowForm(false);
            return string.Empty;
        }

        /// <summary>
        /// 载入并且导入
        /// </summary>
        private void SuiteLoadAndImport()
        {
            // Same sequence as the relation path, with suiteBLL doing the conversion.
            isImporting = true;
            //1.载入Excel
            cmd.ShowOpaqueLayer(this, 125, true);
            SuiteLoadExcel();
            cmd.HideOpaqueLayer();
            //2.转化数据
            cmd.ShowOpaqueLayer(this, 125, true);
            List<ImportLigistModel> list = null;
            string err = string.Empty;
            var dt = suiteBLL.ConvertData(currentParam, currentTpl, tmpXlsDt, ref err, ref list);
            if (!string.IsNullOrEmpty(err))
            {
                Refresh(dt);
                cmd.HideOpaqueLayer();
                MessageBox.Show(err, "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                isImporting = false;
                return;
            }
            RelationSendDataToCallaRa(list, QqdImportMethod.ERP_Suite_Import);
        }

        /// <summary>
        /// 加载Excel
        /// </summary>
        private bool SuiteLoadExcel()
        {
            // Loader with the template from suiteBLL and start-row argument 0.
            if (GridImport.DataSource != null)
            {
                GridImport.DataSource = null;
            }

            this.currentTpl = this.suiteBLL.GetTplCfg(this.currentParam);
            ImportUtils.IsFileInUse(this.currentParam.Path);
            DataTable dt = XlsHelper.ReadExcel(this.currentParam.Path, this.currentTpl.SheetName, 0);
            if (dt.Columns.Count <= 0)
            {
                throw new Exception("选择的数据文件与模版不匹配");
            }
            if (dt.Columns[dt.Columns.Count - 1].ColumnName.Replace(" ", string.Empty) == "导入结果")
            {
                var num = dt.Columns.Count - 1;
                if (num > 0)
                {
                    List<DataRow> listRemove = new List<DataRow>();
                    for (var i = 0; i < dt.Rows.Count; i++)
                    {
                        if (dt.Rows[i] != null && dt.Rows[i][num].ToString().Trim() == "导入成功")
                        {
                            listRemove.Add(dt.Rows[i]);
                        }
                    }
                    for (var i = 0; i < listRemove.Count; i++)
                    {
                        dt.Rows.Remove(listRemove[i]);
                    }
                }
                dt.Columns.Remove("导入结果");
            }

            var remove = new List<string>();
            foreach (DataColumn col in dt.Columns)
            {
                col.ColumnName = !string.IsNullOrEmpty(col.ColumnName) ? col.ColumnName.Trim() : col.ColumnName;
                if (string.IsNullOrEmpty(col.ColumnName) && !remove.Contains(col.ColumnName))
                {
                    remove.Add(col.ColumnName);
                }
            }
            foreach (var remo in remove)
            {
                dt.Columns.Remove(remo);
            }

            foreach (var col in currentTpl.ColumnsData)
            {
                if (dt.Columns.IndexOf(col.Source) < 0)
                {
                    throw new Exception("选择的数据文件与模版不匹配");
                }
            }

            GridImport.DataSource = dt;
            tmpXlsDt = dt;
            DisabledSeq();
            return true;
        }

        /// <summary>
        /// 物流费用
        /// </summary>
        public string LogisticCostImportProfile(string param)
        {
            // Logistic-cost import, also validated with the logistics checks.
            ImportParam p = GetLogisticsImportParam(param);
            if (p == null)
            {
                return string.Empty;
            }
            importType = QqdImportMethod.ERP_LogisticCost_Import;
            currentParam = p;
            LogisticCostLoadAndImport();
            ShowForm(false);
            return string.Empty;
        }

        private void LogisticCostLoadAndImport()
        {
            // Same sequence as the relation path, with logisticCostBLL doing the conversion.
            isImporting = true;
            //1.载入Excel
            cmd.ShowOpaqueLayer(this, 125, true);
            LogisticCostLoadExcel();
            cmd.HideOpaqueLayer();
            //2.转化数据
            cmd.ShowOpaqueLayer(this, 125, true);
            List<ImportLigistModel> list = null;
            string err = string.Empty;
            var dt = logisticCostBLL.ConvertData(currentParam, currentTpl, tmpXlsDt, ref err, ref list);
            if (!string.IsNullOrEmpty(err))
            {
                Refresh(dt);
                cmd.HideOpaqueLayer();
                MessageBox.Show(err, "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                isImporting = false;
                return;
            }
            RelationSendDataToCallaRa(list, QqdImportMethod.ERP_LogisticCost_Import);
        }

        /// <summary>
        /// 加载Excel
        /// </summary>
        private bool LogisticCostLoadExcel()
        {
            // Loader with the template from logisticCostBLL and start-row argument 0.
            if (GridImport.DataSource != null)
            {
                GridImport.DataSource = null;
            }

            this.currentTpl = this.logisticCostBLL.GetTplCfg(this.currentParam);
            //判断文件是否使用 2019/04/01针对Excel损坏的问题
            ImportUtils.IsFileInUse(this.currentParam.Path);
            DataTable dt = XlsHelper.ReadExcel(this.currentParam.Path, this.currentTpl.SheetName, 0);
            if (dt.Columns.Count <= 0)
            {
                throw new Exception("选择的数据文件与模版不匹配");
            }
            //去掉成功的行 2019.4.16 支持有多列时的情况
            if (dt.Columns[dt.Columns.Count - 1].ColumnName.Replace(" ", string.Empty) == "导入结果")
            {
                var num = dt.Columns.Count - 1;
                if (num > 0)
                {
                    List<DataRow> listRemove = new List<DataRow>();
                    for (var i = 0; i < dt.Rows.Count; i++)
                    {
                        if (dt.Rows[i] != null && dt.Rows[i][num].ToString().Trim() == "导入成功")
                        {
                            listRemove.Add(dt.Rows[i]);
                        }
                    }
                    for (var i = 0; i < listRemove.Count; i++)
                    {
                        dt.Rows.Remove(listRemove[i]);
                    }
                }
                dt.Columns.Remove("导入结果");
            }


            var remove = new List<string>();
            foreach (DataColumn col in dt.Columns)
            {
                col.ColumnName = !string.IsNullOrEmpty(col.ColumnName) ? col.ColumnName.Trim() : col.ColumnName;
                if (string.IsNullOrEmpty(col.ColumnName) && !remove.Contains(col.ColumnName))
                {
                    remove.Add(col.ColumnName);
                }
            }
            foreach (var remo in remove)
            {
                dt.Columns.Remove(remo);
            }

            foreach (var col in currentTpl.ColumnsData)
            {
                if (dt.Columns.IndexOf(col.Source) < 0)
                {
                    throw new Exception("选择的数据文件与模版不匹配");
                }
            }

            GridImport.DataSource = dt;
            tmpXlsDt = dt;
            DisabledSeq();
            return true;
        }

        private bool StoreLoadExcel()
        {
            // Loader with the template from storeBLL and start-row argument 0.
            if (GridImport.DataSource != null)
            {
                GridImport.DataSource = null;
            }

            this.currentTpl = this.storeBLL.GetTplCfg(this.currentParam);
            //判断文件是否使用 2019/04/01针对Excel损坏的问题
            ImportUtils.IsFileInUse(this.currentParam.Path);
            DataTable dt = XlsHelper.ReadExcel(this.currentParam.Path, this.currentTpl.SheetName, 0);
            if (dt.Columns.Count <= 0)
            {
                throw new Exception("选择的数据文件与模版不匹配");
            }
            //去掉成功的行 2019.4.16 支持有多列时的情况
            if (dt.Columns[dt.Columns.Count - 1].ColumnName.Replace(" ", string.Empty) == "导入结果")
            {
                var num = dt.Columns.Count - 1;
                if (num > 0)
                {
                    List<DataRow> listRemove = new List<DataRow>();
                    for (var i = 0; i < dt.Rows.Count; i++)
                    {
                        if (dt.Rows[i] != null && dt.Rows[i][num].ToString().Trim() == "导入成功")
                        {
                            listRemove.Add(dt.Rows[i]);
                        }
                    }
                    for (var i = 0; i < listRemove.Count; i++)
                    {
                        dt.Rows.Remove(listRemove[i]);
                    }
                }
                dt.Columns.Remove("导入结果");
            }


            var remove = new List<string>();
            foreach (DataColumn col in dt.Columns)
            {
                col.ColumnName = !string.IsNullOrEmpty(col.ColumnName) ? col.ColumnName.Trim() : col.ColumnName;
                if (string.IsNullOrEmpty(col.ColumnName) && !remove.Contains(col.ColumnName))
                {
                    remove.Add(col.ColumnName);
                }
            }
            foreach (var remo in remove)
            {
                dt.Columns.Remove(remo);
            }

            foreach (var col in currentTpl.ColumnsData)
            {
                if (dt.Columns.IndexOf(col.Source) < 0)
                {
                    throw new Exception("选择的数据文件与模版不匹配");
                }
            }

            GridImport.DataSource = dt;
            tmpXlsDt = dt;
            DisabledSeq();
            return true;
        }

        /// <summary>
        /// Checks only the company, the template name and the file. On failure the message is shown
        /// and null returned; unlike the other parameter readers, nothing is written to the log.
        /// </summary>
        private ImportParam GetStoreImportParam(string param)
        {
            try
            {
                var p = JsonConvert.DeserializeObject<ImportParam>(param) ?? new ImportParam();
                ImportUtils.CheckMustParam(p.ZT, "公司");
                ImportUtils.CheckClearParam(p.TplName, "模板");
                ImportUtils.CheckFile(p.Path);
                return p;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("初始化参数失败:{0}，请重试！", ex.Message), "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return null;
            }
        }

        /// <summary>
        /// 仓库导入模块
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string StoreImportProfile(string param)
        {
            // Store import uses its own, narrower parameter checks.
            ImportParam p = GetStoreImportParam(param);
            if (p == null)
            {
                return string.Empty;
            }
            importType = QqdImportMethod.ERP_Store_Import;
            currentParam = p;
            StoreLoadAndImport();
            ShowForm(false);
            return string.Empty;
        }

        private void StoreLoadAndImport()
        {
            // Same sequence as the relation path, with storeBLL doing the conversion.
            isImporting = true;
            //1.载入Excel
            cmd.ShowOpaqueLayer(this, 125, true);
            StoreLoadExcel();
            cmd.HideOpaqueLayer();
            //2.转化数据
            cmd.ShowOpaqueLayer(this, 125, true);
            List<ImportLigistModel> list = null;
            string err = string.Empty;
            var dt = storeBLL.ConvertData(currentParam, currentTpl, tmpXlsDt, ref err, ref list);
            if (!string.IsNullOrEmpty(err))
            {
                Refresh(dt);
                cmd.HideOpaqueLayer();
                MessageBox.Show(err, "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                isImporting = false;
                return;
            }
            RelationSendDataToCallaRa(list, QqdImportMethod.ERP_Store_Import);
        }

        /// <summary>
        /// Releases the designer container before the base form disposes itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the form. Both panels sit at the same origin with the same size and start
        /// hidden, so ShowForm decides which one appears. The result buttons start hidden until
        /// SetButtonVisible runs, GridImport is read-only with row adding and deleting disabled,
        /// the form is fixed at 800 by 599, and the closing handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportControl));
            this.PanelImport = new System.Windows.Forms.Panel();
            this.BtnExportResult = new System.Windows.Forms.Button();
            this.BtnFresh = new System.Windows.Forms.Button();
            this.BtnClear = new System.Windows.Forms.Button();
            this.BtnForce = new System.Windows.Forms.Button();
            this.GridImport = new System.Windows.Forms.DataGridView();
            this.PanelSet = new System.Windows.Forms.Panel();
            this.BtnAdd = new System.Windows.Forms.Button();
            this.BtnDel = new System.Windows.Forms.Button();
            this.LblMust = new System.Windows.Forms.Label();
            this.BtnCancel = new System.Windows.Forms.Button();
            this.BtnSave = new System.Windows.Forms.Button();
            this.GridTplSet = new System.Windows.Forms.DataGridView();
            this.Required = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.SysField = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.SysFieldTip = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CustomField = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.BtnScan = new System.Windows.Forms.Button();
            this.TxtFile = new System.Windows.Forms.TextBox();
            this.LblFile = new System.Windows.Forms.Label();
            this.LblName = new System.Windows.Forms.Label();
            this.TxtName = new System.Windows.Forms.TextBox();
            this.ListBoxTpl = new System.Windows.Forms.ListBox();
            this.PanelImport.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GridImport)).BeginInit();
            this.PanelSet.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GridTplSet)).BeginInit();
            this.SuspendLayout();
            // 
            // PanelImport
            // 
            this.PanelImport.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("PanelImport.BackgroundImage")));
            this.PanelImport.Controls.Add(this.BtnExportResult);
            this.PanelImport.Controls.Add(this.BtnFresh);
            this.PanelImport.Controls.Add(this.BtnClear);
            this.PanelImport.Controls.Add(this.BtnForce);
            this.PanelImport.Controls.Add(this.GridImport);
            this.PanelImport.Location = new System.Drawing.Point(0, 0);
            this.PanelImport.Name = "PanelImport";
            this.PanelImport.Size = new System.Drawing.Size(797, 573);
            this.PanelImport.TabIndex = 0;
            this.PanelImport.Visible = false;
            // 
            // BtnExportResult
            // 
            this.BtnExportResult.Location = new System.Drawing.Point(714, 530);
            this.BtnExportResult.Name = "BtnExportResult";
            this.BtnExportResult.Size = new System.Drawing.Size(68, 23);
            this.BtnExportResult.TabIndex = 11;
            this.BtnExportResult.Text = "导出结果";
            this.BtnExportResult.UseVisualStyleBackColor = true;
            this.BtnExportResult.Visible = false;
            this.BtnExportResult.Click += new System.EventHandler(this.BtnExportResult_Click);
            // 
            // BtnFresh
            // 
            this.BtnFresh.Location = new System.Drawing.Point(601, 530);
            this.BtnFresh.Name = "BtnFresh";
            this.BtnFresh.Size = new System.Drawing.Size(101, 23);
            this.BtnFresh.TabIndex = 10;
            this.BtnFresh.Text = "刷新并重新导入";
            this.BtnFresh.UseVisualStyleBackColor = true;
            this.BtnFresh.Visible = false;
            this.BtnFresh.Click += new System.EventHandler(this.BtnFresh_Click);
            // 
            // BtnClear
            // 
            this.BtnClear.Location = new System.Drawing.Point(499, 530);
            this.BtnClear.Name = "BtnClear";
            this.BtnClear.Size = new System.Drawing.Size(89, 23);
            this.BtnClear.TabIndex = 9;
            this.BtnClear.Text = "清除导出结果";
            this.BtnClear.UseVisualStyleBackColor = true;
            this.BtnClear.Visible = false;
            this.BtnClear.Click += new System.EventHandler(this.BtnClear_Click);
            // 
            // BtnForce
            // 
            this.BtnForce.Location = new System.Drawing.Point(397, 530);
            this.BtnForce.Name = "BtnForce";
            this.BtnForce.Size = new System.Drawing.Size(89, 23);
            this.BtnForce.TabIndex = 9;
            this.BtnForce.Text = "强制导入";
            this.BtnForce.UseVisualStyleBackColor = true;
            this.BtnForce.Visible = false;
            this.BtnForce.Click += new System.EventHandler(this.BtnForce_Click);
            // 
            // GridImport
            // 
            this.GridImport.AllowUserToAddRows = false;
            this.GridImport.AllowUserToDeleteRows = false;
            this.GridImport.BackgroundColor = System.Drawing.Color.White;
            this.GridImport.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.GridImport.Location = new System.Drawing.Point(16, 20);
            this.GridImport.Name = "GridImport";
            this.GridImport.ReadOnly = true;
            this.GridImport.RowTemplate.Height = 23;
            this.GridImport.Size = new System.Drawing.Size(765, 504);
            this.GridImport.TabIndex = 8;
            // 
            // PanelSet
            // 
            this.PanelSet.BackgroundImage = global::CallaRa.Import.Properties.Resources.background;
            this.PanelSet.Controls.Add(this.BtnAdd);
            this.PanelSet.Controls.Add(this.BtnDel);
            this.PanelSet.Controls.Add(this.LblMust);
            this.PanelSet.Controls.Add(this.BtnCancel);
            this.PanelSet.Controls.Add(this.BtnSave);
            this.PanelSet.Controls.Add(this.GridTplSet);
            this.PanelSet.Controls.Add(this.BtnScan);
            this.PanelSet.Controls.Add(this.TxtFile);
            this.PanelSet.Controls.Add(this.LblFile);
            this.PanelSet.Controls.Add(this.LblName);
            this.PanelSet.Controls.Add(this.TxtName);
            this.PanelSet.Controls.Add(this.ListBoxTpl);
            this.PanelSet.Location = new System.Drawing.Point(0, 0);
            this.PanelSet.Name = "PanelSet";
            this.PanelSet.Size = new System.Drawing.Size(797, 573);
            this.PanelSet.TabIndex = 1;
            this.PanelSet.Visible = false;
            // 
            // BtnAdd
            // 
            this.BtnAdd.Location = new System.Drawing.Point(21, 20);
            this.BtnAdd.Name = "BtnAdd";
            this.BtnAdd.Size = new System.Drawing.Size(75, 23);
            this.BtnAdd.TabIndex = 21;
            this.BtnAdd.Text = "新建模版";
            this.BtnAdd.UseVisualStyleBackColor = true;
            this.BtnAdd.Click += new System.EventHandler(this.BtnAdd_Click);
            // 
            // BtnDel
            // 
            this.BtnDel.Location = new System.Drawing.Point(101, 20);
            this.BtnDel.Name = "BtnDel";
            this.BtnDel.Size = new System.Drawing.Size(75, 23);
            this.BtnDel.TabIndex = 20;
            this.BtnDel.Text = "删除模版";
            this.BtnDel.UseVisualStyleBackColor = true;
            this.BtnDel.Click += new System.EventHandler(this.BtnDel_Click);
            // 
            // LblMust
            // 
            this.LblMust.AutoSize = true;
            this.LblMust.BackColor = System.Drawing.Color.Transparent;
            this.LblMust.ForeColor = System.Drawing.Color.Red;
            this.LblMust.Location = new System.Drawing.Point(289, 30);
            this.LblMust.Name = "LblMust";
            this.LblMust.Size = new System.Drawing.Size(11, 12);
            this.LblMust.TabIndex = 19;
            this.LblMust.Text = "*";
            // 
            // BtnCancel
            // 
            this.BtnCancel.Location = new System.Drawing.Point(701, 522);
            this.BtnCancel.Name = "BtnCancel";
            this.BtnCancel.Size = new System.Drawing.Size(75, 23);
            this.BtnCancel.TabIndex = 18;
            this.BtnCancel.Text = "退出";
            this.BtnCancel.UseVisualStyleBackColor = true;
            this.BtnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // BtnSave
            // 
            this.BtnSave.Location = new System.Drawing.Point(601, 522);
            this.BtnSave.Name = "BtnSave";
            this.BtnSave.Size = new System.Drawing.Size(75, 23);
            this.BtnSave.TabIndex = 17;
            this.BtnSave.Text = "保存";
            this.BtnSave.UseVisualStyleBackColor = true;
            this.BtnSave.Click += new System.EventHandler(this.BtnSave_Click);
            // 
            // GridTplSet
            // 
            this.GridTplSet.AllowUserToAddRows = false;
            this.GridTplSet.AllowUserToDeleteRows = false;
            this.GridTplSet.BackgroundColor = System.Drawing.Color.White;
            this.GridTplSet.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.GridTplSet.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Required,
            this.SysField,
            this.SysFieldTip,
            this.CustomField});
            this.GridTplSet.Location = new System.Drawing.Point(229, 120);
            this.GridTplSet.MultiSelect = false;
            this.GridTplSet.Name = "GridTplSet";
            this.GridTplSet.RowTemplate.Height = 23;
            this.GridTplSet.Size = new System.Drawing.Size(547, 372);
            this.GridTplSet.TabIndex = 16;
            this.GridTplSet.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.GridTplSet_CellPainting);
            // 
            // Required
            // 
            this.Required.DataPropertyName = "Required";
            this.Required.HeaderText = "";
            this.Required.Name = "Required";
            this.Required.ReadOnly = true;
            this.Required.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Required.Width = 10;
            // 
            // SysField
            // 
            this.SysField.DataPropertyName = "SysField";
            this.SysField.HeaderText = "系统字段";
            this.SysField.Name = "SysField";
            // 
            // SysFieldTip
            // 
            this.SysFieldTip.DataPropertyName = "SysFieldTip";
            this.SysFieldTip.HeaderText = "系统字段说明";
            this.SysFieldTip.Name = "SysFieldTip";
            this.SysFieldTip.Width = 280;
            // 
            // CustomField
            // 
            this.CustomField.DataPropertyName = "CustomField";
            this.CustomField.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.CustomField.HeaderText = "自定义字段";
            this.CustomField.Name = "CustomField";
            // 
            // BtnScan
            // 
            this.BtnScan.Location = new System.Drawing.Point(663, 73);
            this.BtnScan.Name = "BtnScan";
            this.BtnScan.Size = new System.Drawing.Size(75, 23);
            this.BtnScan.TabIndex = 15;
            this.BtnScan.Text = "选择模版";
            this.BtnScan.UseVisualStyleBackColor = true;
            this.BtnScan.Click += new System.EventHandler(this.BtnScan_Click);
            // 
            // TxtFile
            // 
            this.TxtFile.Location = new System.Drawing.Point(315, 75);
            this.TxtFile.Name = "TxtFile";
            this.TxtFile.ReadOnly = true;
            this.TxtFile.Size = new System.Drawing.Size(337, 21);
            this.TxtFile.TabIndex = 14;
            // 
            // LblFile
            // 
            this.LblFile.AutoSize = true;
            this.LblFile.BackColor = System.Drawing.Color.Transparent;
            this.LblFile.Location = new System.Drawing.Point(229, 80);
            this.LblFile.Name = "LblFile";
            this.LblFile.Size = new System.Drawing.Size(65, 12);
            this.LblFile.TabIndex = 13;
            this.LblFile.Text = "文件名称：";
            // 
            // LblName
            // 
            this.LblName.AutoSize = true;
            this.LblName.BackColor = System.Drawing.Color.Transparent;
            this.LblName.Location = new System.Drawing.Point(229, 30);
            this.LblName.Name = "LblName";
            this.LblName.Size = new System.Drawing.Size(65, 12);
            this.LblName.TabIndex = 12;
            this.LblName.Text = "模版名称：";
            // 
            // TxtName
            // 
            this.TxtName.Location = new System.Drawing.Point(315, 26);
            this.TxtName.Name = "TxtName";
            this.TxtName.Size = new System.Drawing.Size(337, 21);
            this.TxtName.TabIndex = 11;
            // 
            // ListBoxTpl
            // 
            this.ListBoxTpl.DisplayMember = "TplName";
            this.ListBoxTpl.FormattingEnabled = true;
            this.ListBoxTpl.ItemHeight = 12;
            this.ListBoxTpl.Location = new System.Drawing.Point(21, 50);
            this.ListBoxTpl.Name = "ListBoxTpl";
            this.ListBoxTpl.Size = new System.Drawing.Size(155, 496);
            this.ListBoxTpl.TabIndex = 10;
            this.ListBoxTpl.ValueMember = "TplName";
            this.ListBoxTpl.SelectedIndexChanged += new System.EventHandler(this.ListBoxTpl_SelectedIndexChanged);
            // 
            // ImportControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(784, 560);
            this.Controls.Add(this.PanelSet);
            this.Controls.Add(this.PanelImport);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(800, 599);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(800, 599);
            this.Name = "ImportControl";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "管家婆全渠道订单导入";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ImportControl_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ImportControl_FormClosed);
            this.PanelImport.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.GridImport)).EndInit();
            this.PanelSet.ResumeLayout(false);
            this.PanelSet.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GridTplSet)).EndInit();
            this.ResumeLayout(false);
        }
    }
}

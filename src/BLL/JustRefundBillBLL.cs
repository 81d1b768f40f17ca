/*
 * Validates the rows of a refund-detail spreadsheet and packs them into a single request for the
 * JustRefundImport interface, then maps the response back onto the sheet as per-row messages.
 * GetConfig lists the expected headers and each column's checks. ConvertTo runs FilterData, which
 * writes a result cell on every sheet row and builds a table keyed by lowercased target names.
 * ConvertTo submits that table only if every row passes and there are no more than
 * maxPostBillCount rows. GetResult takes the service result and fills a result column, using each
 * item's Seq as a zero-based row index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using CallaRa.Import.Model;
using CallaRa.Import.Model.Result;
using StructureMap;
using CallaRa.Import.Model.Enumeration;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using CallaRa.Import.Utils;

namespace CallaRa.Import.BLL
{
	/// <summary>
	/// 退款单导入逻辑
	/// </summary>
	[Pluggable("JustRefundImport")]
	public class JustRefundBillBLL : DefaultBLL<ImportParam, JustRefundBillResult, JustRefundBillItemResult>
	{

		/// <summary>
		/// 终端单据处理最大行数
		/// </summary>
		protected const int maxPostBillCount = 9999;

		#region Override Method

		/// <summary>
		/// 接口名
		/// </summary>
		public override ApiName ApiName
		{
			get { return ApiName.JustRefundImport; }
		}
		/// <summary>
		/// 转换成接口提交的数据
		/// </summary>
		/// <param name="tmpXlsDt"></param>
		/// <param name="errMsg"></param>
		/// <param name="apiData"></param>
		/// <returns></returns>
		public override DataTable ConvertTo(DataTable tmpXlsDt, ref string errMsg, ref List<JustRefundBillResult> apiData)
		{
			// Work on a copy so the caller's table is not altered; this copy gets the result
			// column and is returned.
			DataTable dtSource = tmpXlsDt.Copy();
			if (dtSource == null || dtSource.Rows.Count == 0)
			{
				errMsg = "没有可导入的数据。";
			}
			else if (dtSource.Columns.Contains("导入结果"))
			{
				// A 导入结果 column shows the sheet has already been through FilterData or GetResult,
				// so it is rejected instead of being validated a second time.
				errMsg = "数据已导入。";
			}
			else
			{
				DataTable dtResult = null;
				// FilterData adds the result column to dtSource even when validation fails, so the
				// returned table still carries a message for each row.
				if (!FilterData(TableCfg, out dtResult, ref dtSource))
				{
					errMsg = "客户端验证未通过，导入失败。请修改错误数据后刷新重试！";
				}
				else if (dtResult != null && dtResult.Rows.Count > maxPostBillCount)
				{
					// dtResult holds one row per sheet row, so 9999 rows are accepted and 10000
					// are rejected.
					errMsg = string.Format("导入数量已超过最大行数【{0}】，请修改后刷新重试！", maxPostBillCount);
				}
				else
				{
					apiData = new List<JustRefundBillResult>();
					List<JustRefundBillItemResult> dtItem = ConvertUtils.DataTableToList<JustRefundBillItemResult>(dtResult);
					// All rows go into the Items of one request object, together with the caller's
					// ZT, EShop, User and LoginMark.
					apiData.Add(
							  new JustRefundBillResult()
							  {
								  ZT = this.Param.ZT,
								  EShop = this.Param.EShop,
								  User = this.Param.User,
								  LoginMark = this.Param.LoginMark,
								  Items = dtItem.ToList()
							  });
				}
			}
			// Returned on every path; errMsg tells the caller whether apiData was filled.
			return dtSource;
		}
		/// <summary>
		/// 客户端验证
		/// </summary>
		/// <param name="tplCfg"></param>
		/// <param name="dtResult"></param>
		/// <param name="dtSource"></param>
		/// <returns></returns>
		private bool FilterData(TableCfg tplCfg, out DataTable dtResult, ref DataTable dtSource)
		{
			// Columns are renamed on this copy only, so dtSource keeps the original headers that
			// users see next to the result column.
			DataTable dt = dtSource.Copy();
			dtSource.Columns.Add("导入结果", typeof(string));
			dtSource.Columns["导入结果"].SetOrdinal(0);
			bool isPass = true;
			List<ColumnCfg> tplDetails = tplCfg.ColumnsData;
			dtResult = new DataTable();
			dtResult.Columns.Add("seq", typeof(object));
			Type type = typeof(object);
			// Only headers that exactly equal a config Source become result columns, named by
			// their lowercased Target; other columns are neither validated nor sent.
			IEnumerator ie = dt.Columns.GetEnumerator();
			while (ie.MoveNext())
			{
				DataColumn column = (DataColumn)ie.Current;
				ColumnCfg tCFG = tplDetails.Find(c => c.Source == column.ColumnName);
				if (tCFG != null)
				{
					column.ColumnName = tCFG.Target.ToLower();
					dtResult.Columns.Add(column.ColumnName, type);
				}
			}
			for (int rowIndex = 0; rowIndex < dt.Rows.Count; rowIndex++)
			{
				DataRow dr = dt.Rows[rowIndex];
				DataRow drS = dtSource.Rows[rowIndex];
				StringBuilder resultError = new StringBuilder(8000);
				DataRow drResult = dtResult.NewRow();
				dtResult.Rows.Add(drResult);
				for (int colsIndex = 0; colsIndex < dt.Columns.Count; colsIndex++)
				{
					string fieldName = dt.Columns[colsIndex].ColumnName;
					if (dtResult.Columns.IndexOf(fieldName) >= 0)
					{
						ColumnCfg tpl = tplDetails.Find(c => c.Target.ToLower() == fieldName);
						if (tpl != null)
						{
							string cell = dr[colsIndex] != DBNull.Value && dr[colsIndex] != null ? dr[colsIndex].ToString() : string.Empty;
							string pattern = @"[\t\n\r]";
							// Tabs and line breaks are removed and the value is trimmed, so a cell
							// holding only whitespace counts as empty.
							cell = Regex.Replace(cell, pattern, string.Empty, RegexOptions.IgnoreCase);
							cell = cell.Trim();
							bool isEmpty = string.IsNullOrEmpty(cell);
							string SourceFieldDes = tpl.Source;
							StringBuilder sbError = new StringBuilder(); ;
							string columnError = string.Format("【{0}】列：", SourceFieldDes);
							object cellValue = null;
							// The length limit is counted in bytes under Encoding.Default. A
							// character that encodes to several bytes therefore uses more of the
							// limit than one. A MaxLength of 0 turns this check off.
							if (tpl.MaxLength != 0 && !isEmpty && tpl.MaxLength < Encoding.Default.GetBytes(cell).Length)
							{
								sbError.Append("数据长度超过了系统允许长度；");
							}
							//正则校验
							if (tpl.DataType == DataType.None)
							{
								string pattern1 = tpl.Regex;
								if (!isEmpty && !Regex.IsMatch(cell, pattern1))
								{
									sbError.Append("数据格式不对；");
								}
							}
							else if (!isEmpty && !ImportUtils.CheckDataType(cell, tpl.DataType, ref cellValue))
							{
								// When it succeeds, CheckDataType can fill cellValue, and a
								// non-null cellValue is stored instead of the raw cell.
								sbError.Append("数据类型不对；");
							}
							else if (!isEmpty)
							{
								//数据类型为Demical、INT时验证是否允许为负数和0
								if (tpl.DataType == DataType.Decimal || tpl.DataType == DataType.Int)
								{
									// This parse only runs after CheckDataType has accepted the
									// cell.
									decimal value = Convert.ToDecimal(cell);
									if (!tpl.IsAllowNegtive && value < 0)
									{
										sbError.Append("不能为负数；");
									}
									else if (!tpl.IsAllowZero && value == 0)
									{
										sbError.Append("不能为零；");
									}
								}
							}
							// A column with an AlternateSource is never reported as empty here; it
							// is only checked against its alternate column below.
							if (tpl.IsRequired == 1 && string.IsNullOrEmpty(tpl.AlternateSource) && isEmpty)
							{
								sbError.Append("不能为空；");
							}
							else if (!string.IsNullOrEmpty(tpl.AlternateSource) && isEmpty)
							{
								// The alternate name is looked up among the renamed, lowercased
								// columns, so AlternateSource must name a Target and not a header.
								string alFieldName = tpl.AlternateSource.ToLower();
								if (dt.Columns.IndexOf(alFieldName) >= 0)
								{
									object cellAlValue = dr[alFieldName];
									if (cellAlValue == DBNull.Value || cellAlValue == null || string.IsNullOrEmpty(cellAlValue.ToString()))
									{
										sbError.AppendFormat(tpl.Tip);
									}
								}
								else
								{
									sbError.AppendFormat("{0};", tpl.Tip);
								}
							}
							if (sbError.Length > 0)
							{
								resultError.AppendFormat("{0}{1}", columnError, sbError.ToString());
								isPass = false;
							}
							// seq is the zero-based sheet row index; GetResult later reads it back
							// from each returned item to find the row.
							dtResult.Rows[dtResult.Rows.Count - 1]["seq"] = rowIndex;
							dtResult.Rows[dtResult.Rows.Count - 1][fieldName] = cellValue != null ? cellValue : dr[fieldName];
						}
					}
				}
				// All column errors for the row are joined, each prefixed by its header, for
				// example 验证失败:【订单编号】列：不能为空；.
				drS["导入结果"] = resultError.Length > 0 ? string.Format("验证失败:{0}", resultError.ToString()) : "验证成功";
			}
			// False if any cell in any row failed, which stops ConvertTo from building apiData.
			return isPass;
		}

		public override DataTable GetResult(DataTable tmpXlsForceDt, ResultBase result)
		{
			DataTable tmpXlsDt = tmpXlsForceDt.Copy();
			DataColumn colResult = new DataColumn("导入结果");
			colResult.DataType = typeof(string);
			tmpXlsDt.Columns.Add(colResult);
			tmpXlsDt.Columns["导入结果"].SetOrdinal(0);
			List<DataRow> postErrorDatas = new List<DataRow>();
			bool isHasItem = result.Items != null && result.Items.Count() > 0;//是否有子项
			if (isHasItem)//循环提交结果
			{
				if (result.IsError)
				{
					var errorDatas = result.Items.Select(x => JsonConvert.DeserializeObject<JustRefundBillItemResult>(ConvertUtils.ToJson(x)));
					//有错误值
					foreach (JustRefundBillItemResult data in errorDatas)
					{
						if (data.Seq >= 0 && data.Seq < tmpXlsDt.Rows.Count && !string.IsNullOrEmpty(data.Message))
						{
							DataRow dr = tmpXlsDt.Rows[data.Seq];
							dr["导入结果"] = string.Format("导入失败：{0}", data.Message);//填充错误信息
							postErrorDatas.Add(dr);
						}
					}
				}
			}
			string noItemValue = result.IsError ? string.Format("导入失败：{0}", result.Message) : isHasItem ? null : "导入成功";
			for (int i = 0; i < tmpXlsDt.Rows.Count; i++)
			{
				DataRow dr = tmpXlsDt.Rows[i];
				if (!isHasItem)
				{
					dr["导入结果"] = noItemValue;
				}
				else
				{
					bool drResultHasValue = dr["导入结果"] != DBNull.Value && dr["导入结果"] != null && !string.IsNullOrEmpty(dr["导入结果"].ToString());
					if (!postErrorDatas.Exists(c => c == dr))//未提交的数据
					{
						dr["导入结果"] = drResultHasValue ? dr["导入结果"] : "导入成功";
					}
				}
			}
			return tmpXlsDt;
		}
		#endregion

		#region Method

		/// <summary>
		/// 获取配置
		/// </summary>
		/// <returns></returns>
		public override TableCfg GetConfig()
		{
			TableCfg tableCfg = new TableCfg() { ColumnsData = new List<ColumnCfg>(), DataBeginRow = 2, SheetName = "退款单明细" };//数据开始行数
			//订单编号
			tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 1, MaxLength = 50, IsRequired = 1, Source = "订单编号", Target = "BillCode" });
			//网店售后单号（退款编号）		
			tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 3, MaxLength = 50, IsRequired = 0, Source = "网店售后单号", Target = "RefundID" });
			//售后原因
			tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 4, MaxLength = 50, IsRequired = 1, Source = "售后原因", Target = "Reason" });
			//往来单位编号
			tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 5, MaxLength = 50, IsRequired = 0, Source = "往来单位编号", Target = "BTypeCode" });
			//业务员编号
			tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 6, MaxLength = 20, IsRequired = 1, Source = "业务员编号", Target = "ElyCode" });

			//网店商品名称
			tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 7, MaxLength = 200, IsRequired = 0, Source = "网店商品名称", Target = "EShopGoodsName" });
			//网店商品规格
			tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 8, MaxLength = 150, IsRequired = 0, Source = "网店商品规格", Target = "EShopSKUName" });
			//本地商家编码
			tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 9, MaxLength = 50, IsRequired = 1, Source = "本地商家编码", Target = "MCCode" });
			//退款金额
			tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 10, DataType = DataType.Decimal, IsRequired = 0, Source = "退款金额", Target = "Amount" });

			tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 11, IsRequired = 0, DataType = DataType.Decimal, Source = "退买家运费", Target = "FreightTotal" });


			return tableCfg;
		}
		#endregion
	}

}

using CallaRa.Import.Entity;
using DisplayAttribute = System.ComponentModel.DataAnnotations.DisplayAttribute;

namespace CallaRa.Import.Model.Result
{
    /// <summary>
    /// 导入商品仓库分配情况
    /// </summary>
    public class GoodsWhsMatchResult : ImportResult<GoodsWhsMatchItemResult>
    {

    }

    /// <summary>
    /// 导入商品仓库子项
    /// </summary>
    public class GoodsWhsMatchItemResult : ImportItemResult
    {
        /// <summary>
        /// 商品编号
        /// </summary>
        [Required()]
        [MaxLength(50)]
        [Display(Name = "商品编号")]
        public string GoodsCode { get; set; } = string.Empty;

        /// <summary>
        /// 计量单位
        /// </summary>
        [MaxLength(50)]
        [Display(Name = "计量单位")]
        public string UnitName { get; set; } = string.Empty;

        /// <summary>
        /// 仓库编号
        /// </summary>
        [Required()]
        [MaxLength(50)]
        [Display(Name = "仓库编号")]
        public string WhsCode { get; set; } = string.Empty;
    }
}

namespace CallaRa.Import.Model.Bill
{
    /// <summary>
    /// 带网店的一批数据
    /// </summary>
    public class ImportStoreRelationModel : ImportLigistModel
    {
        /// <summary>
        /// 网店
        /// </summary>
        public string EShop { get; set; }
    }
}

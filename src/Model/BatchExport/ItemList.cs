/*
 * Holds one flat JSON record as public properties that Json.NET fills by key and can write back
 * out, with no logic of its own. Every property has a JsonProperty attribute that fixes its JSON
 * key and ignores null values in both directions. When reading, a JSON null or a missing key
 * leaves the property at its default: null for string and object members, 0 for int, false for
 * bool and DateTime.MinValue for the single date. When writing, null reference members are left
 * out, but value-type members are always written. Parsing, checking or converting the many text
 * fields is left to the code that uses the object.
 */
using System;
using Newtonsoft.Json;

namespace CallaRa.Import.Model.BatchExport
{
    /// <summary>
    /// Each instance is a mutable set of auto-properties with no constructor, validation or rules
    /// linking one field to another, so any mix of values can be set. Under Json.NET's default
    /// settings, a key in the JSON that matches no property is skipped rather than raising an
    /// error. Because nulls are ignored when reading, a null token never overwrites a value already
    /// set when an existing instance is populated again.
    /// </summary>
    public class ItemList
    {
        /// <summary>
        /// Json.NET reads and writes the key given in PropertyName, not the C# name. Renaming the
        /// property does not change the JSON. Editing the string does change the key, and then
        /// existing data will no longer fill the property. The same applies to every property
        /// below.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "StorageNo")]
        public string StorageNo { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "FlagName")]
        public string FlagName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "PrintSNo")]
        public string PrintSNo { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "RefundStatus")]
        public string RefundStatus { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "TradeStatus")]
        public string TradeStatus { get; set; }

        /// <summary>
        /// Codes such as this one are kept as text exactly as received. Nothing in this class
        /// trims, checks or normalises them, so leading zeros and surrounding spaces survive a
        /// round trip.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "BillCode")]
        public string BillCode { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "ReplaceStore")]
        public string ReplaceStore { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "WhsName")]
        public string WhsName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "LogistSource")]
        public string LogistSource { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "LogistBillCode")]
        public string LogistBillCode { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "LogistBTypeName")]
        public string LogistBTypeName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "TpName")]
        public string TpName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "BTypeName")]
        public string BTypeName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "ElyName")]
        public string ElyName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "FinanceName")]
        public string FinanceName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "OrderType")]
        public string OrderType { get; set; }

        /// <summary>
        /// EShopTypeID is a string, while EShopID further down is an int. They are separate JSON
        /// keys, and nothing here keeps them consistent or derives one from the other.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "EShopTypeID")]
        public string EShopTypeID { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "EShopName")]
        public string EShopName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "EShopBillCode")]
        public string EShopBillCode { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "BuyMessage")]
        public string BuyMessage { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "Remark")]
        public string Remark { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "Remark2")]
        public string Remark2 { get; set; }

        /// <summary>
        /// Weight, RealWeight, Size and the quantity fields after them are strings, so no numeric
        /// parsing happens when reading. A JSON number is taken as its text, so 1.5 arrives as
        /// "1.5". When writing, the value goes out as a quoted string. Code that sums or compares
        /// these values must parse them first, because ordinal string comparison puts "10" before
        /// "9".
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "Weight")]
        public string Weight { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "RealWeight")]
        public string RealWeight { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "Size")]
        public string Size { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "BillQty")]
        public string BillQty { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "GoodsQty")]
        public string GoodsQty { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "SKUCount")]
        public string SKUCount { get; set; }

        /// <summary>
        /// Total, Privilege, PayRecTotal and FreightTotal are also strings, so no decimal
        /// conversion or rounding takes place here. A JSON string "12.30" stays "12.30" and does
        /// not become 12.3. Any arithmetic on these amounts needs an explicit parse, with a choice
        /// of culture, by the caller.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "Total")]
        public string Total { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "Privilege")]
        public string Privilege { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "PayRecTotal")]
        public string PayRecTotal { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "FreightTotal")]
        public string FreightTotal { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "FreightType")]
        public string FreightType { get; set; }

        /// <summary>
        /// HideBuyerAccount, HideReceiver, HideTel, HideMTel and HideAddress are separate keys from
        /// BuyerAccount, Receiver, Tel, MTel and Address further down. Nothing in this class
        /// derives one from the other, so each is filled only from its own JSON key, and any of
        /// them may be null while its counterpart is set.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "HideBuyerAccount")]
        public string HideBuyerAccount { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "HideReceiver")]
        public string HideReceiver { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "HideTel")]
        public string HideTel { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "HideMTel")]
        public string HideMTel { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "PostCode")]
        public string PostCode { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "HideAddress")]
        public string HideAddress { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "DeliveryType")]
        public string DeliveryType { get; set; }

        /// <summary>
        /// IsInvoice, and IsCOD below, are strings, unlike the Is-prefixed bool members later in
        /// the class. Their values are kept as text, so callers must test them by string comparison
        /// rather than as true or false.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "IsInvoice")]
        public string IsInvoice { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "InvoiceTitle")]
        public string InvoiceTitle { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "InvoiceType")]
        public string InvoiceType { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "BuyFreight")]
        public string BuyFreight { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "IsCOD")]
        public string IsCOD { get; set; }

        /// <summary>
        /// ECreateTime, PayTime and CreateTime are strings, so their text is stored as received and
        /// is not parsed into a date. Only BillDate is a DateTime. Sorting or comparing these
        /// fields works on the characters, which matches time order only when every value uses the
        /// same fixed-width format.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "ECreateTime")]
        public string ECreateTime { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "PayTime")]
        public string PayTime { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "Payment")]
        public string Payment { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "BElyName")]
        public string BElyName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "CreateTime")]
        public string CreateTime { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "OperatorName")]
        public string OperatorName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "LockedRemark")]
        public string LockedRemark { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "SyncSuccessStr")]
        public string SyncSuccessStr { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "SyncLog")]
        public string SyncLog { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "GoodsCode")]
        public string GoodsCode { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "GoodsName")]
        public string GoodsName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "SKUCode")]
        public string SKUCode { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "SKUName")]
        public string SKUName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "Unit")]
        public string Unit { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "DQty")]
        public string DQty { get; set; }

        /// <summary>
        /// AllocatePrintDate, LogisticsPrintDate and SendPrintDate are plain strings, while
        /// DISTTagPrintDate further down is typed as object. A change to how one print date is read
        /// therefore does not carry over to the others.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "AllocatePrintDate")]
        public string AllocatePrintDate { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "LogisticsPrintDate")]
        public string LogisticsPrintDate { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "SendPrintDate")]
        public string SendPrintDate { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "DISTPrintSNo")]
        public string DISTPrintSNo { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "AuditFailReason")]
        public string AuditFailReason { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "VipWhsCode")]
        public string VipWhsCode { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "CheckCode")]
        public string CheckCode { get; set; }

        /// <summary>
        /// PackageCount is the first value-type member. A null in the JSON is skipped rather than
        /// failing, so the value stays 0. Because an int is never null, it is always written out,
        /// so a missing value comes back as an explicit 0 after a round trip.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "PackageCount")]
        public int PackageCount { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "ZTID")]
        public int ZTID { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "BillNO")]
        public string BillNO { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "RowCount")]
        public int RowCount { get; set; }

        /// <summary>
        /// A bool that is absent or null in the JSON reads as false. After deserialising, there is
        /// no way to tell an explicit false from a missing key, and writing the object back always
        /// emits the field.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "IsLocked")]
        public bool IsLocked { get; set; }

        /// <summary>
        /// IsMergeSplit is an int, not a bool, as are SyncSuccess, NoStock, SelfPick, CanMerge and
        /// IsPreSell below. The number is stored as sent and nothing here maps it to true or false,
        /// so a test such as == 1 and a test such as != 0 can disagree for a value like 2.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "IsMergeSplit")]
        public int IsMergeSplit { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "FlagID")]
        public int FlagID { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "IsSendPrint")]
        public bool IsSendPrint { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "IsAllocatePrint")]
        public bool IsAllocatePrint { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "IsDISTTagPrint")]
        public bool IsDISTTagPrint { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "IsLogisticsPrint")]
        public bool IsLogisticsPrint { get; set; }

        /// <summary>
        /// PickStatus and the status fields that follow are bools, so each holds only two states. A
        /// missing key cannot be told apart from false.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "PickStatus")]
        public bool PickStatus { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "InspectionStatus")]
        public bool InspectionStatus { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "SendStatus")]
        public bool SendStatus { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "SyncStatus")]
        public bool SyncStatus { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "InventoryStatus")]
        public bool InventoryStatus { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "Banner")]
        public int Banner { get; set; }

        /// <summary>
        /// WhsID and WhsName are separate keys and are not cross-checked, so an object can hold an
        /// id that does not match its name. BTypeID and LogistBTypeID relate to their name fields
        /// in the same way.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "WhsID")]
        public int WhsID { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "BTypeID")]
        public int BTypeID { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "LogistBTypeID")]
        public int LogistBTypeID { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "EShopID")]
        public int EShopID { get; set; }

        /// <summary>
        /// PayMentTime is an int key, separate from the string PayTime earlier in the class.
        /// Json.NET matches keys exactly first, so the two do not collide. Nothing converts between
        /// them.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "PayMentTime")]
        public int PayMentTime { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "CreatorID")]
        public int CreatorID { get; set; }

        /// <summary>
        /// BillDate is the only DateTime member. When the key is missing or null, it stays at
        /// DateTime.MinValue. Code that checks for an unset date must compare against that value,
        /// because the property cannot be null. When writing, Json.NET emits the date in its
        /// default ISO 8601 form.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "BillDate")]
        public DateTime BillDate { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "Checked")]
        public bool Checked { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "AuditStatus")]
        public bool AuditStatus { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "FAuditStatus")]
        public bool FAuditStatus { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "BuyerAccount")]
        public string BuyerAccount { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "BuyerName")]
        public string BuyerName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "Receiver")]
        public string Receiver { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "Tel")]
        public string Tel { get; set; }

        /// <summary>
        /// Province, City, District, AreaID, AreaName and Address are independent keys. No field is
        /// built from the others, so callers that need a full address must put it together
        /// themselves.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "Province")]
        public string Province { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "City")]
        public string City { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "District")]
        public string District { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "AreaID")]
        public int AreaID { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "Address")]
        public string Address { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "MTel")]
        public string MTel { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "AreaName")]
        public string AreaName { get; set; }

        /// <summary>
        /// DECEShopBillCode and the ENC-prefixed members are kept as opaque strings. This class
        /// performs no encoding, decoding or transformation on them in either direction.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "DECEShopBillCode")]
        public string DECEShopBillCode { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "ENCAddress")]
        public string ENCAddress { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "ENCMTel")]
        public string ENCMTel { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "ENCReceiver")]
        public string ENCReceiver { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "EShopAccount")]
        public string EShopAccount { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "EShopGoodsName")]
        public string EShopGoodsName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "EShopSKUName")]
        public string EShopSKUName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "MCCode")]
        public string MCCode { get; set; }

        /// <summary>
        /// Color is typed as object, so its runtime type depends on the JSON. A JSON string gives a
        /// string, or a DateTime when the text looks like a date under the default date handling. A
        /// whole number gives a long, an object gives a JObject and an array gives a JArray.
        /// Callers must check the type before casting. The other object-typed members behave the
        /// same way.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "Color")]
        public object Color { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "MergeSplitBillCode")]
        public string MergeSplitBillCode { get; set; }

        /// <summary>
        /// SyncSuccess is an int and sits alongside SyncSuccessStr (string) and SyncStatus (bool).
        /// They are three separate keys with no link between them, so their values can disagree.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "SyncSuccess")]
        public int SyncSuccess { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "NeedRecTotal")]
        public int NeedRecTotal { get; set; }

        /// <summary>
        /// LogistBTypeID2 is an object, while LogistBTypeID is an int. Because the JSON shape
        /// decides its runtime type, the two are not comparable without a conversion first.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "LogistBTypeID2")]
        public object LogistBTypeID2 { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "BTypeCode")]
        public object BTypeCode { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "WeightStatus")]
        public bool WeightStatus { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "SameGoodsOrder")]
        public int SameGoodsOrder { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "BeforeWhsName")]
        public object BeforeWhsName { get; set; }

        /// <summary>
        /// BeforeWhsID is an int, while BeforeWhsName is an object and BeforeLogistNo a string.
        /// Their types differ, so copying values between these fields and their WhsID and WhsName
        /// counterparts needs a conversion.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "BeforeWhsID")]
        public int BeforeWhsID { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "IsRemarkModified")]
        public bool IsRemarkModified { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "IsAddressModified")]
        public bool IsAddressModified { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "IsPay")]
        public bool IsPay { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "TradeChanged")]
        public bool TradeChanged { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "ElyID")]
        public int ElyID { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "BeforeBTypeID")]
        public int BeforeBTypeID { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "BeforeLogistNo")]
        public string BeforeLogistNo { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "BeforeBTypeName")]
        public object BeforeBTypeName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "NoStock")]
        public int NoStock { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "FinanceID")]
        public int FinanceID { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "SelfPick")]
        public int SelfPick { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "NoRelation")]
        public int NoRelation { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "CanMerge")]
        public int CanMerge { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "ServiceType")]
        public int ServiceType { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "TradeChanged2")]
        public bool TradeChanged2 { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "IsPreSell")]
        public int IsPreSell { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "ServiceType2")]
        public int ServiceType2 { get; set; }

        /// <summary>
        /// PoNO and PoNo further down are two separate keys that differ only in letter case, and
        /// they are typed as string and object respectively. Json.NET tries an exact-case match
        /// first, so each key fills its own property. Changing either PropertyName to the other's
        /// spelling would produce a duplicate key in the contract.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "PoNO")]
        public string PoNO { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "StoreName")]
        public string StoreName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "DeliveryID")]
        public object DeliveryID { get; set; }

        /// <summary>
        /// StorageNo2 is an object, whereas StorageNo is a string. Values read into it may arrive
        /// as a number or a string, depending on how the JSON encodes them.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "StorageNo2")]
        public object StorageNo2 { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "PoNo")]
        public object PoNo { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "DeliveryNo")]
        public object DeliveryNo { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "DDTMSDeliveryCode")]
        public string DDTMSDeliveryCode { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "MergeMTel")]
        public string MergeMTel { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "MergeReceiver")]
        public string MergeReceiver { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "DECEShopBillCode2")]
        public string DECEShopBillCode2 { get; set; }

        /// <summary>
        /// DeliveryTime, like ArrivalTime, DeliveryTime2 and SignTime, is an object. With
        /// Json.NET's default date parsing, a string in a recognised date format is read as a
        /// DateTime rather than a string. The same field can therefore hold different CLR types
        /// from one record to the next.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "DeliveryTime")]
        public object DeliveryTime { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "ArrivalTime")]
        public object ArrivalTime { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "DeliveryBTypeName")]
        public object DeliveryBTypeName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "DeliveryBTypeID")]
        public object DeliveryBTypeID { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "DeliveryMethod")]
        public object DeliveryMethod { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "DadaSourceID")]
        public object DadaSourceID { get; set; }

        /// <summary>
        /// AuditFailReason2 is a separate key from AuditFailReason. Both are strings and neither is
        /// copied to the other.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "AuditFailReason2")]
        public string AuditFailReason2 { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "IsMultPackage")]
        public bool IsMultPackage { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "IsDISTConfirmPrint")]
        public bool IsDISTConfirmPrint { get; set; }

        /// <summary>
        /// DISTTagPrintDate is an object, unlike the string print dates above, so it is subject to
        /// the same date-parsing behaviour as the other object-typed time fields.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "DISTTagPrintDate")]
        public object DISTTagPrintDate { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "LogUpgrade")]
        public bool LogUpgrade { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "ESLogCode")]
        public object ESLogCode { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "HomeService")]
        public bool HomeService { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "DeliveryTime2")]
        public object DeliveryTime2 { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "SignTime")]
        public object SignTime { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "UrgeDelivery")]
        public bool UrgeDelivery { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "SF88")]
        public bool SF88 { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "MulAccount")]
        public object MulAccount { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "BannerImage")]
        public object BannerImage { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "WWAccount")]
        public object WWAccount { get; set; }

        /// <summary>
        /// Alert, HandleStatus, PrintFlag, Handle and LogisticsAction are plain strings with no
        /// allowed set of values enforced here. Any text in the JSON is accepted and written back
        /// unchanged.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "Alert")]
        public string Alert { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "HandleStatus")]
        public string HandleStatus { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "PrintFlag")]
        public string PrintFlag { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "Handle")]
        public string Handle { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "LogisticsAction")]
        public string LogisticsAction { get; set; }

        /// <summary>
        /// RowIndex is the only property whose C# name differs from its JSON key. It is read from
        /// and written to the key "__rowIndex", including the two leading underscores. When the key
        /// is absent, it stays at 0.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "__rowIndex")]
        public int RowIndex { get; set; }
    }
}

namespace CallaRa.Import.Entity
{
    /// <summary>
    /// 验证
    /// </summary>
    public interface IValidate
    {
        /// <summary>
        /// 验证
        /// </summary>
        /// <returns></returns>
        bool Validate();
        /// <summary>
        /// 错误消息
        /// </summary>
        string ErrorMessage { get; set; }
        /// <summary>
        /// 输入参数
        /// </summary>
        object InputValue { get; set; }
    }
}

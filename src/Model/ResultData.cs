namespace CallaRa.Import.Model
{
    /// <summary>
    /// 返回给网页的结果
    /// </summary>
    public class ResultData
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// 附加数据或错误信息
        /// </summary>
        public string CustomData { get; set; }

        /// <summary>
        /// 成功
        /// </summary>
        public static T Success<T>() where T : ResultData, new()
        {
            return new T { IsSuccess = true };
        }

        /// <summary>
        /// 失败
        /// </summary>
        public static T Error<T>(string msg) where T : ResultData, new()
        {
            return new T { IsSuccess = false, CustomData = msg };
        }
    }
}

namespace Ralrolix.AppBase.Dtos.ResDtos
{
    /// <summary>
    /// 接口返回结果
    /// </summary>
    public class ResultData
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 失败信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 返回数据
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// 成功结果
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static ResultData Success(object data)
        {
            return new ResultData { IsSuccess = true, Data = data };
        }

        /// <summary>
        /// 失败结果
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static ResultData Fail(string message)
        {
            return new ResultData { IsSuccess = false, Message = message };
        }
    }
}

namespace HH.Project.Data
{
    /// <summary>
    /// 功能权限
    /// </summary>
    public class BA_FunctionAuth
    {
        public decimal Id { get; set; }

        public string InIdCode { get; set; }

        public string MenuCode { get; set; }
    }
}

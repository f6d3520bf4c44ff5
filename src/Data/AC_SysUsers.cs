namespace HH.Project.Data
{
    /// <summary>
    /// 系统用户
    /// </summary>
    public class AC_SysUsers
    {
        public decimal Id { get; set; }

        public string UserName { get; set; }
    }
}

namespace HH.Project.Data
{
    /// <summary>
    /// 系统角色
    /// </summary>
    public class AC_SysRoles
    {
        public decimal Id { get; set; }

        public string Code { get; set; }

        public int RFlags { get; set; }
    }
}

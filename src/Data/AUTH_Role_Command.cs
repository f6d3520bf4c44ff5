namespace HH.Project.Data
{
    /// <summary>
    /// 角色功能授权
    /// </summary>
    public class AUTH_Role_Command
    {
        public decimal IdSysRoles { get; set; }

        public decimal IdFunctionAuth { get; set; }
    }
}

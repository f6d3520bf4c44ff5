namespace HH.Project.Data
{
    /// <summary>
    /// 用户角色关系
    /// </summary>
    public class REF_User_Roles
    {
        public decimal IdSysUsers { get; set; }

        public decimal IdSysRoles { get; set; }
    }
}

namespace HH.Project.Data
{
    /// <summary>
    /// 系统菜单
    /// </summary>
    public class BA_SysMenu
    {
        public string Code { get; set; }

        public string CodeParent { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }

        public string Icon { get; set; }

        public decimal Order { get; set; }

        public byte MenuType { get; set; }

        public bool IsVisibled { get; set; }

        public bool IsAuthority { get; set; }

        public bool IsEndGrade { get; set; }
    }
}
